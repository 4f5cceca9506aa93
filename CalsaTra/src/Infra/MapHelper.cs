/*
 * Converts values between the domain model (Domain2) and the service-contract types
 * (ServiceContracts) that pass between the app and the service. Each conversion is an overload of
 * one static Map method, and the compiler picks the overload from the argument's type. Enum
 * overloads copy each value to the contract or domain member of the same name and throw
 * NotImplementedException for any value without a case. The MFA type, protocol selection and
 * protocol conflict enums have overloads in both directions. Model overloads build domain objects
 * and call the enum overloads for their nested fields, and the FaultException overload turns known
 * typed WCF faults into domain exceptions.
 */
using System;
using System.ServiceModel;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow.Exceptions;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.User;
using CalsaTra.Domain2.User.Exceptions;
using CalsaTra.Domain2.Settings.VpnProtocol;
using CalsaTra.Domain2.Vpn.Events;
using CalsaTra.Domain2.VpnStatus;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.Infra
{
    /// <summary>
    /// Has no fields, so each Map result depends only on its argument and calls can come in any
    /// order.
    /// </summary>
    public static class MapHelper
    {
        /// <summary>
        /// Domain to contract direction. Unknown has its own case, so only a value with no case
        /// here, such as an integer cast to the enum, reaches the default and throws.
        /// </summary>
        public static ServiceContracts.MfaShared.MfaType Map(Domain2.MfaShared.MfaType mfaType)
        {
            switch (mfaType)
            {
                case Domain2.MfaShared.MfaType.Unknown:
                    return ServiceContracts.MfaShared.MfaType.Unknown;
                case Domain2.MfaShared.MfaType.Totp:
                    return ServiceContracts.MfaShared.MfaType.Totp;
                case Domain2.MfaShared.MfaType.Sms:
                    return ServiceContracts.MfaShared.MfaType.Sms;
                case Domain2.MfaShared.MfaType.Recovery:
                    return ServiceContracts.MfaShared.MfaType.Recovery;
                default:
                    throw new NotImplementedException($"Could not cast {mfaType} to {typeof(ServiceContracts.MfaShared.MfaType)}.");
            }
        }

        /// <summary>
        /// Only EmailCode and Password have cases, so any other value throws before a caller such
        /// as UserAdapter.DisableMfaMethod can build its command.
        /// </summary>
        public static ServiceContracts.User.VerificationType Map(Domain2.User.VerificationType verificationType)
        {
            switch (verificationType)
            {
                case Domain2.User.VerificationType.EmailCode:
                    return ServiceContracts.User.VerificationType.EmailCode;
                case Domain2.User.VerificationType.Password:
                    return ServiceContracts.User.VerificationType.Password;
                default:
                    throw new NotImplementedException($"Could not cast {verificationType} to {typeof(ServiceContracts.MfaShared.MfaType)}.");
            }
        }

        /// <summary>
        /// Copies Enabled and MaskedPhoneNumber unchanged and converts Method through the
        /// contract-to-domain MfaType overload below. MfaConfigurationChangedEventMapper applies
        /// this to every item of its event.
        /// </summary>
        public static MfaConfigurationItem Map(ServiceContracts.MfaShared.MfaConfigurationItem i)
        {
            return new MfaConfigurationItem
            {
                Enabled = i.Enabled,
                Method = Map(i.Method),
                MaskedPhoneNumber = i.MaskedPhoneNumber
            };
        }

        /// <summary>
        /// Inverse of the first overload. A contract value with no case throws
        /// NotImplementedException rather than falling back to Unknown.
        /// </summary>
        public static MfaType Map(ServiceContracts.MfaShared.MfaType method)
        {
            switch (method)
            {
                case ServiceContracts.MfaShared.MfaType.Unknown:
                    return Domain2.MfaShared.MfaType.Unknown;
                case ServiceContracts.MfaShared.MfaType.Totp:
                    return Domain2.MfaShared.MfaType.Totp;
                case ServiceContracts.MfaShared.MfaType.Sms:
                    return Domain2.MfaShared.MfaType.Sms;
                case ServiceContracts.MfaShared.MfaType.Recovery:
                    return Domain2.MfaShared.MfaType.Recovery;
                default:
                    throw new NotImplementedException($"Could not cast {method} to {typeof(Domain2.MfaShared.MfaType)}.");
            }
        }

        /// <summary>
        /// Each arm matches a FaultException&lt;T&gt; whose detail type is one of five contract
        /// exceptions. It builds the matching domain exception with the fault's message and the
        /// fault itself as the inner exception. Only the RemoteErrorException arm reads Detail, and
        /// it passes Detail.ErrorCode on. The arms test different closed generic types, so their
        /// order does not change which one matches. A plain FaultException, or one with any other
        /// detail type, yields null rather than an exception.
        /// </summary>
        public static DomainException Map(FaultException ex)
        {
            return ex switch
            {
                FaultException<ServiceContracts.LoginFlow.Exceptions.InvalidMultiFactorTokenException> dataEx =>
                    new InvalidMultiFactorTokenException(dataEx.Message, dataEx),
                FaultException<ServiceContracts.User.Exceptions.InvalidPhoneNumberException> dataEx =>
                    new InvalidPhoneNumberException(dataEx.Message, dataEx),
                FaultException<ServiceContracts.User.Exceptions.InvalidMultiFactorSetupTokenException> dataEx =>
                    new InvalidMultiFactorSetupTokenException(dataEx.Message, dataEx),
                FaultException<ServiceContracts.Exceptions.RemoteErrorException> dataEx =>
                    new Domain2.Exceptions.RemoteErrorException(dataEx.Message, dataEx, dataEx.Detail.ErrorCode),
                FaultException<ServiceContracts.Exceptions.OtherDomainExceptionDetails> dataEx =>
                    new OtherDomainException(dataEx.Message, dataEx),
                _ => null,
            };
        }

        /// <summary>
        /// Domain to contract protocol selection. Each of the five named values maps to the
        /// contract member of the same name. Anything else throws, and the message includes the
        /// value's type and the value.
        /// </summary>
        public static ServiceContracts.Settings.VpnProtocolSettingSelection Map(VpnProtocolSettingSelection newVpnProtocolSetting)
        {
            switch (newVpnProtocolSetting)
            {
                case VpnProtocolSettingSelection.Unknown:
                    return ServiceContracts.Settings.VpnProtocolSettingSelection.Unknown;
                case VpnProtocolSettingSelection.Auto:
                    return ServiceContracts.Settings.VpnProtocolSettingSelection.Auto;
                case VpnProtocolSettingSelection.OpenVpnUdp:
                    return ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnUdp;
                case VpnProtocolSettingSelection.OpenVpnTcp:
                    return ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnTcp;
                case VpnProtocolSettingSelection.ValsaLia:
                    return ServiceContracts.Settings.VpnProtocolSettingSelection.ValsaLia;
                default:
                    throw new NotImplementedException($"Got unknown {newVpnProtocolSetting.GetType()} {newVpnProtocolSetting}.");
            }
        }

        /// <summary>
        /// Domain to contract direction for the three conflict values. Any other value throws.
        /// </summary>
        public static ServiceContracts.Settings.ProtocolChangeConflict Map(ProtocolChangeConflict protocolChangeConflict)
        {
            switch (protocolChangeConflict)
            {
                case ProtocolChangeConflict.None:
                    return ServiceContracts.Settings.ProtocolChangeConflict.None;
                case ProtocolChangeConflict.CurrentlyConnected:
                    return ServiceContracts.Settings.ProtocolChangeConflict.CurrentlyConnected;
                case ProtocolChangeConflict.NoProtocolOnCurrentlyConnected:
                    return ServiceContracts.Settings.ProtocolChangeConflict.NoProtocolOnCurrentlyConnected;
                default:
                    throw new NotImplementedException($"Got unknown {protocolChangeConflict.GetType()} {protocolChangeConflict}.");
            }
        }

        /// <summary>
        /// Contract to domain direction, the inverse of the overload above, with the same three
        /// cases and the same throw for anything else.
        /// </summary>
        public static ProtocolChangeConflict Map(ServiceContracts.Settings.ProtocolChangeConflict protocolChangeConflict)
        {
            switch (protocolChangeConflict)
            {
                case ServiceContracts.Settings.ProtocolChangeConflict.None:
                    return ProtocolChangeConflict.None;
                case ServiceContracts.Settings.ProtocolChangeConflict.CurrentlyConnected:
                    return ProtocolChangeConflict.CurrentlyConnected;
                case ServiceContracts.Settings.ProtocolChangeConflict.NoProtocolOnCurrentlyConnected:
                    return ProtocolChangeConflict.NoProtocolOnCurrentlyConnected;
                default:
                    throw new NotImplementedException($"Got unknown {protocolChangeConflict.GetType()} {protocolChangeConflict}.");
            }
        }

        /// <summary>
        /// Contract to domain protocol selection, the inverse of the overload at the top of this
        /// group. Unknown is an explicit case, so only values outside these five throw.
        /// </summary>
        public static VpnProtocolSettingSelection Map(ServiceContracts.Settings.VpnProtocolSettingSelection protocolSelection)
        {
            switch (protocolSelection)
            {
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Unknown:
                    return VpnProtocolSettingSelection.Unknown;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Auto:
                    return VpnProtocolSettingSelection.Auto;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnUdp:
                    return VpnProtocolSettingSelection.OpenVpnUdp;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnTcp:
                    return VpnProtocolSettingSelection.OpenVpnTcp;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.ValsaLia:
                    return VpnProtocolSettingSelection.ValsaLia;
                default:
                    throw new NotImplementedException($"Got unknown {protocolSelection.GetType()} {protocolSelection}.");
            }
        }

        /// <summary>
        /// Builds the domain state-change event from its two mapped parts.
        /// VpnStateNotifyEventMapper calls this to convert the state-change event nested in its
        /// source. An unmapped ConnectionState or VpnProtocol throws, so no partly built event is
        /// returned.
        /// </summary>
        public static VpnStateChangedEvent Map(ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent source)
        {
            return new VpnStateChangedEvent(
                connectionState: Map(source.ConnectionState),
                connectionInfo: Map(source.ConnectionInfo)
            );
        }

        /// <summary>
        /// A null info gives null for the Option result instead of throwing. Non-null info is
        /// copied into the domain ConnectionInfo in constructor order: GatewayId, DisplayName,
        /// protocol, IsPreferredProtocol. VpnProtocol is converted by the VpnTechnology overload on
        /// the way.
        /// </summary>
        public static DalnoTro.Utils.Option<Domain2.Vpn.Models.ConnectionInfo> Map(ServiceContracts.Vpn.ServiceMessages.ConnectionInfo? info)
        {
            return info switch
            {
                null => null,
                _ => new Domain2.Vpn.Models.ConnectionInfo(
                    info.GatewayId,
                    info.DisplayName,
                    Map(info.VpnProtocol),
                    info.IsPreferredProtocol
                )
            };
        }

        /// <summary>
        /// Only Connected, Disconnected and Connecting have arms. Any other state value throws
        /// rather than being mapped to some default state.
        /// </summary>
        public static Domain2.Vpn.Models.VpnState Map(ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent.State value)
        {
            return value switch
            {
                ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent.State.Connected => Domain2.Vpn.Models.VpnState.Connected,
                ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent.State.Disconnected => Domain2.Vpn.Models.VpnState.Disconnected,
                ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent.State.Connecting => Domain2.Vpn.Models.VpnState.Connecting,
                _ => throw new NotImplementedException($"Got unknown {value.GetType()} {value}.")
            };
        }

        /// <summary>
        /// Unknown is mapped explicitly, so only values outside these four throw.
        /// </summary>
        public static Domain2.Vpn.Models.VpnTechnology Map(ServiceContracts.Vpn.ServiceMessages.VpnTechnology protocol)
        {
            return protocol switch
            {
                ServiceContracts.Vpn.ServiceMessages.VpnTechnology.OpenUdp => Domain2.Vpn.Models.VpnTechnology.OpenUdp,
                ServiceContracts.Vpn.ServiceMessages.VpnTechnology.OpenTcp => Domain2.Vpn.Models.VpnTechnology.OpenTcp,
                ServiceContracts.Vpn.ServiceMessages.VpnTechnology.ValsaLia => Domain2.Vpn.Models.VpnTechnology.ValsaLia,
                ServiceContracts.Vpn.ServiceMessages.VpnTechnology.Unknown => Domain2.Vpn.Models.VpnTechnology.Unknown,
                _ => throw new NotImplementedException($"Got unknown VpnTechnology {protocol}.")
            };
        }

        /// <summary>
        /// Fields are passed positionally, so their order must match the domain Gateway
        /// constructor. CountryCode is wrapped through ConvertToOption. Type goes through the
        /// GatewayType overload, which throws for anything but Shared or Private.
        /// </summary>
        public static Domain2.Gateways.Gateway Map(ServiceContracts.Gateways.Gateway g)
        {
            return new Domain2.Gateways.Gateway(
                g.Id,
                g.Identifier,
                g.CountryCode.ConvertToOption(),
                g.Name,
                Map(g.Type),
                g.IsSmartAccessEnabled,
                g.IsSplitTunneling);
        }

        public static Domain2.Gateways.GatewayType Map(ServiceContracts.Gateways.GatewayType type)
        {
            return type switch
            {
                ServiceContracts.Gateways.GatewayType.Shared => Domain2.Gateways.GatewayType.Shared,
                ServiceContracts.Gateways.GatewayType.Private => Domain2.Gateways.GatewayType.Private,
                _ => throw new NotImplementedException($"Could not map {type}.")
            };
        }
    }
}
