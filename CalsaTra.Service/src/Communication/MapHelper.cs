/*
 * Converts values between domain models and service-contract types in both directions, with one
 * Map overload per pair chosen by the argument's static type. Enum maps are one-to-one switch
 * expressions that throw NotImplementedException for any value without an arm, such as an integer
 * cast to an undefined member. Object maps copy fields and call the enum maps for nested values,
 * so one bad nested enum fails the whole conversion. The DomainException overload is the default
 * translation the listener base uses when a domain error must reach the app.
 */
using System;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.ServiceContracts.Exceptions;
using CalsaTra.ServiceContracts.Gateways;
using CalsaTra.ServiceContracts.LoginFlow.Exceptions;
using CalsaTra.ServiceContracts.MfaShared;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings;
using CalsaTra.ServiceContracts.User;
using CalsaTra.ServiceContracts.User.Exceptions;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;

namespace CalsaTra.Service.Communication
{
    public static class MapHelper
    {
        /// <summary>
        /// Contract-to-domain MFA type, used for incoming app commands; each of the four members
        /// maps to the domain member of the same name.
        /// </summary>
        public static CalsaTra.Domain.Api.Models.MfaType Map(ServiceContracts.MfaShared.MfaType value)
        {
            return value switch
            {
                ServiceContracts.MfaShared.MfaType.Unknown => CalsaTra.Domain.Api.Models.MfaType.Unknown,
                ServiceContracts.MfaShared.MfaType.Recovery => CalsaTra.Domain.Api.Models.MfaType.Recovery,
                ServiceContracts.MfaShared.MfaType.Sms => CalsaTra.Domain.Api.Models.MfaType.Sms,
                ServiceContracts.MfaShared.MfaType.Totp => CalsaTra.Domain.Api.Models.MfaType.Totp,
                _ => throw new NotImplementedException($"Can't map {value} to {value.GetType()}.")
            };
        }

        /// <summary>
        /// Only EmailCode and Password are accepted. Any other contract value throws before the
        /// user call is made.
        /// </summary>
        public static CalsaTra.Domain.Api.Models.VerificationType Map(ServiceContracts.User.VerificationType value)
        {
            return value switch
            {
                ServiceContracts.User.VerificationType.EmailCode => CalsaTra.Domain.Api.Models.VerificationType.EmailCode,
                ServiceContracts.User.VerificationType.Password => CalsaTra.Domain.Api.Models.VerificationType.Password,

                _ => throw new NotImplementedException($"Can't map {value} to {value.GetType()}.")
            };
        }

        /// <summary>
        /// Enabled and MaskedPhoneNumber are copied as-is. Only Method is converted, through the
        /// domain-to-contract MfaType overload below, so an unmapped method throws and no item is
        /// produced.
        /// </summary>
        public static ServiceContracts.MfaShared.MfaConfigurationItem Map(CalsaTra.Domain.Api.Models.MfaConfigurationItem i)
        {
            return new ServiceContracts.MfaShared.MfaConfigurationItem
            {
                Enabled = i.Enabled,
                Method = Map(i.Method),
                MaskedPhoneNumber = i.MaskedPhoneNumber
            };
        }

        /// <summary>
        /// Mirror of the contract-to-domain overload above. A member added to only one of the two
        /// switches maps in one direction and throws in the other.
        /// </summary>
        public static ServiceContracts.MfaShared.MfaType Map(CalsaTra.Domain.Api.Models.MfaType value)
        {
            return value switch
            {
                CalsaTra.Domain.Api.Models.MfaType.Unknown => ServiceContracts.MfaShared.MfaType.Unknown,
                CalsaTra.Domain.Api.Models.MfaType.Recovery => ServiceContracts.MfaShared.MfaType.Recovery,
                CalsaTra.Domain.Api.Models.MfaType.Sms => ServiceContracts.MfaShared.MfaType.Sms,
                CalsaTra.Domain.Api.Models.MfaType.Totp => ServiceContracts.MfaShared.MfaType.Totp,

                _ => throw new NotImplementedException($"Could not map {value} to {value.GetType()}.")
            };
        }

        /// <summary>
        /// Arms are tested top to bottom, so if the five specific remote errors derive from
        /// RemoteErrorException, their own arms win over the general one. The RemoteErrorException
        /// arm keeps ErrorCode and passes the domain exception along. Any other domain error, for
        /// example one with no arm here, becomes an OtherDomainException built from the original.
        /// </summary>
        public static ServerHandledException Map(Common.Domain.Exceptions.DomainException ex)
        {
            return ex switch
            {
                CalsaTra.Domain.Exceptions.RemoteError.DeviceLimitReachedException => new ServiceContracts.LoginFlow.Exceptions.DeviceLimitReachedException(),
                CalsaTra.Domain.Exceptions.RemoteError.InvalidMultiFactorTokenException => new ServiceContracts.LoginFlow.Exceptions.InvalidMultiFactorTokenException(),
                CalsaTra.Domain.Exceptions.RemoteError.InvalidMultiFactorSetupTokenException => new ServiceContracts.User.Exceptions.InvalidMultiFactorSetupTokenException(),
                CalsaTra.Domain.Exceptions.RemoteError.InvalidPhoneNumberException => new ServiceContracts.User.Exceptions.InvalidPhoneNumberException(),
                CalsaTra.Domain.Exceptions.RemoteError.InvalidVerificationCodeException => new ServiceContracts.User.Exceptions.InvalidVerificationCodeException(),
                CalsaTra.Domain.Exceptions.RemoteError.RemoteErrorException re => new ServiceContracts.Exceptions.RemoteErrorException(re.ErrorCode, re),
                _ => new OtherDomainException(ex),
            };
        }

        /// <summary>
        /// Domain protocol selection to contract selection. Auto and Unknown pass through the same
        /// way as the three concrete protocols, and each of the five members keeps its name.
        /// </summary>
        public static ServiceContracts.Settings.VpnProtocolSettingSelection Map(CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection value)
        {
            return value switch
            {
                CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection.Unknown => ServiceContracts.Settings.VpnProtocolSettingSelection.Unknown,
                CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection.Auto => ServiceContracts.Settings.VpnProtocolSettingSelection.Auto,
                CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection.ValsaLia => ServiceContracts.Settings.VpnProtocolSettingSelection.ValsaLia,
                CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection.OpenVpnUdp => ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnUdp,
                CalsaTra.Domain.Settings.Protocol.VpnProtocolSettingSelection.OpenVpnTcp => ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnTcp,

                _ => throw new NotImplementedException($"Could not map {value} to {value.GetType()}."),
            };
        }

        /// <summary>
        /// Domain VPN technology to contract technology. Unknown is passed through, not rejected.
        /// </summary>
        public static ServiceContracts.Vpn.ServiceMessages.VpnTechnology Map(CalsaTra.Domain.Api.Models.VpnTechnology value)
        {
            return value switch
            {
                CalsaTra.Domain.Api.Models.VpnTechnology.ValsaLia => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.ValsaLia,
                CalsaTra.Domain.Api.Models.VpnTechnology.OpenUdp => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.OpenUdp,
                CalsaTra.Domain.Api.Models.VpnTechnology.OpenTcp => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.OpenTcp,
                CalsaTra.Domain.Api.Models.VpnTechnology.Unknown => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.Unknown,

                _ => throw new NotImplementedException($"Could not map {value} to {value.GetType()}."),
            };
        }

        /// <summary>
        /// Gateway copy for the app. Type goes through the GatewayType overload, so a gateway whose
        /// type is neither Shared nor Private throws instead of being sent.
        /// </summary>
        public static ServiceContracts.Gateways.Gateway Map(CalsaTra.Domain.Api.Models.Gateway g)
        {
            return new ServiceContracts.Gateways.Gateway
            {
                Id = g.Id,
                Identifier = g.Identifier,
                CountryCode = g.CountryCode,
                Name = g.Name,
                Type = Map(g.Type),
                IsSmartAccessEnabled = g.IsSmartAccessEnabled,
                IsSplitTunneling = g.IsSplitTunneling
            };
        }

        /// <summary>
        /// Only Shared and Private exist on the contract side.
        /// </summary>
        public static ServiceContracts.Gateways.GatewayType Map(CalsaTra.Domain.Api.Models.GatewayType type)
        {
            return type switch
            {
                CalsaTra.Domain.Api.Models.GatewayType.Shared => ServiceContracts.Gateways.GatewayType.Shared,
                CalsaTra.Domain.Api.Models.GatewayType.Private => ServiceContracts.Gateways.GatewayType.Private,
                _ => throw new NotImplementedException($"Could not map {type}, to {typeof(ServiceContracts.Gateways.GatewayType)}")
            };
        }
    }
}
