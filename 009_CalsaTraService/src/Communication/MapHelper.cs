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
    /// <summary>
    /// Converts between domain types and service contract types in both directions. Enum maps throw
    /// NotImplementedException for any value without a case, so a member added on one side needs a
    /// matching case here.
    /// </summary>
    public static class MapHelper
    {
        /// <summary>
        /// Contract to domain, used for MFA types that arrive in app commands.
        /// </summary>
        public static Domain.Api.Models.MfaType Map(ServiceContracts.MfaShared.MfaType value)
        {
            return value switch
            {
                ServiceContracts.MfaShared.MfaType.Undefined => Domain.Api.Models.MfaType.Undefined,
                ServiceContracts.MfaShared.MfaType.None => Domain.Api.Models.MfaType.None,
                ServiceContracts.MfaShared.MfaType.Sms => Domain.Api.Models.MfaType.Sms,
                ServiceContracts.MfaShared.MfaType.Totp => Domain.Api.Models.MfaType.Totp,
                _ => throw new NotImplementedException($"Can't map {value} to {value.GetType()}.")
            };
        }

        /// <summary>
        /// Only SetupMfa and DisableMfa are accepted. Any other contract value throws before the
        /// user call is made.
        /// </summary>
        public static Domain.Api.Models.VerificationType Map(ServiceContracts.User.VerificationType value)
        {
            return value switch
            {
                ServiceContracts.User.VerificationType.SetupMfa => Domain.Api.Models.VerificationType.SetupMfa,
                ServiceContracts.User.VerificationType.DisableMfa => Domain.Api.Models.VerificationType.DisableMfa,

                _ => throw new NotImplementedException($"Can't map {value} to {value.GetType()}.")
            };
        }

        /// <summary>
        /// MaskedPhoneNumber is copied as given. The mapping does no masking of its own.
        /// </summary>
        public static ServiceContracts.MfaShared.MfaConfigurationItem Map(Domain.Api.Models.MfaConfigurationItem i)
        {
            return new ServiceContracts.MfaShared.MfaConfigurationItem
            {
                Enabled = i.Enabled,
                Method = Map(i.Method),
                MaskedPhoneNumber = i.MaskedPhoneNumber
            };
        }

        public static ServiceContracts.MfaShared.MfaType Map(Domain.Api.Models.MfaType value)
        {
            return value switch
            {
                Domain.Api.Models.MfaType.Undefined => ServiceContracts.MfaShared.MfaType.Undefined,
                Domain.Api.Models.MfaType.None => ServiceContracts.MfaShared.MfaType.None,
                Domain.Api.Models.MfaType.Sms => ServiceContracts.MfaShared.MfaType.Sms,
                Domain.Api.Models.MfaType.Totp => ServiceContracts.MfaShared.MfaType.Totp,

                _ => throw new NotImplementedException($"Could not map {value} to {value.GetType()}.")
            };
        }

        /// <summary>
        /// Order matters. The specific remote errors have to come before RemoteErrorException, or
        /// they would fall into that generic case and lose their own contract type. Any other
        /// domain error is wrapped as OtherDomainException, so this never throws for a non-null
        /// input.
        /// </summary>
        public static ServerHandledException Map(Common.Domain.Exceptions.DomainException ex)
        {
            return ex switch
            {
                Domain.Exceptions.RemoteError.DeviceLimitReachedException => new ServiceContracts.LoginFlow.Exceptions.DeviceLimitReachedException(),
                Domain.Exceptions.RemoteError.InvalidMultiFactorTokenException => new ServiceContracts.LoginFlow.Exceptions.InvalidMultiFactorTokenException(),
                Domain.Exceptions.RemoteError.InvalidMultiFactorSetupTokenException => new ServiceContracts.User.Exceptions.InvalidMultiFactorSetupTokenException(),
                Domain.Exceptions.RemoteError.InvalidPhoneNumberException => new ServiceContracts.User.Exceptions.InvalidPhoneNumberException(),
                Domain.Exceptions.RemoteError.InvalidVerificationCodeException => new ServiceContracts.User.Exceptions.InvalidVerificationCodeException(),
                Domain.Exceptions.RemoteError.RemoteErrorException re => new ServiceContracts.Exceptions.RemoteErrorException(re.ErrorCode, re),
                _ => new OtherDomainException(ex),
            };
        }

        /// <summary>
        /// Domain protocol selection to contract selection, one to one. An unknown value throws.
        /// </summary>
        public static ServiceContracts.Settings.VpnProtocolSettingSelection Map(Domain.Settings.Protocol.VpnProtocolSettingSelection value)
        {
            return value switch
            {
                Domain.Settings.Protocol.VpnProtocolSettingSelection.Undefined => ServiceContracts.Settings.VpnProtocolSettingSelection.Undefined,
                Domain.Settings.Protocol.VpnProtocolSettingSelection.Auto => ServiceContracts.Settings.VpnProtocolSettingSelection.Auto,
                Domain.Settings.Protocol.VpnProtocolSettingSelection.ValsaLia => ServiceContracts.Settings.VpnProtocolSettingSelection.ValsaLia,
                Domain.Settings.Protocol.VpnProtocolSettingSelection.Udp => ServiceContracts.Settings.VpnProtocolSettingSelection.Udp,
                Domain.Settings.Protocol.VpnProtocolSettingSelection.Tcp => ServiceContracts.Settings.VpnProtocolSettingSelection.Tcp,

                _ => throw new NotImplementedException($"Could not map {value} to {value.GetType()}."),
            };
        }

        /// <summary>
        /// Domain VPN technology to contract technology. Undefined is passed through, not rejected.
        /// </summary>
        public static ServiceContracts.Vpn.ServiceMessages.VpnTechnology Map(Domain.Api.Models.VpnTechnology value)
        {
            return value switch
            {
                Domain.Api.Models.VpnTechnology.ValsaLia => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.ValsaLia,
                Domain.Api.Models.VpnTechnology.OpenVpn => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.OpenVpn,
                Domain.Api.Models.VpnTechnology.Auto => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.Auto,
                Domain.Api.Models.VpnTechnology.Undefined => ServiceContracts.Vpn.ServiceMessages.VpnTechnology.Undefined,

                _ => throw new NotImplementedException($"Could not map {value} to {value.GetType()}."),
            };
        }

        /// <summary>
        /// Type goes through the GatewayType map, so a gateway with an unmapped type makes the
        /// whole conversion throw.
        /// </summary>
        public static ServiceContracts.Gateways.Gateway Map(Domain.Api.Models.Gateway g)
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
        /// Only Server and Peer exist on the contract side.
        /// </summary>
        public static ServiceContracts.Gateways.GatewayType Map(Domain.Api.Models.GatewayType type)
        {
            return type switch
            {
                Domain.Api.Models.GatewayType.Server => ServiceContracts.Gateways.GatewayType.Server,
                Domain.Api.Models.GatewayType.Peer => ServiceContracts.Gateways.GatewayType.Peer,
                _ => throw new NotImplementedException($"Could not map {type}, to {typeof(ServiceContracts.Gateways.GatewayType)}")
            };
        }
    }
}
