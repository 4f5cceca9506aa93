/*
 * Implements the domain's settings interfaces over one messaging client: each write builds the
 * matching service command from the new value and sends it, and the protocol-conflict check sends
 * a query and maps the reply back. MapHelper converts the protocol selection and conflict values
 * in both directions. The adapter keeps no setting values itself; its only state is the client
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Infra.ServiceCommunication;

namespace CalsaTra.Infra.Settings
{
    /// <summary>
    /// Several interfaces declare Overwrite with the same bool parameter, so those are implemented
    /// explicitly and can only be reached through the interface type; each one sends a different
    /// command.
    /// </summary>
    public class SettingsAdapter 
        : Domain2.Settings.FavoriteGateways.IFavoriteGatewaysSetting,
        Domain2.Settings.VpnProtocol.IVpnProtocolSetting,
        Domain2.Settings.TrustedNetworks.ITrustedNetworksSetting,
        Domain2.Settings.AutoConnect.IAutoConnectToGatewaySetting,
        Domain2.Settings.LanAccess.ILanAccessSetting,
        Domain2.Settings.AutoConnect.IIsWiFiAutoConnectEnabledSetting,
        Domain2.Settings.AutoConnect.IIsAppStartAutoConnectEnabledSetting,
        Domain2.Settings.KillSwitch.IIsKillSwitchEnabledSetting,
        Domain2.Settings.ThreatBlock.IThreatBlockSetting,
        Domain2.Settings.AutoStart.IIsAutoStartEnabledSetting,
        Domain2.Settings.VpnNotifications.IAreVpnNotificationsEnabledSetting,
        Domain2.Settings.AlwaysOnVpn.IAlwaysOnVpnSetting,
        Domain2.Settings.SmartAccess.ISmartAccessOnlineSettings
    {
        /// <summary>
        /// Shared by every method; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly IMessagingClient _messagingClient;

        public SettingsAdapter(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        /// <summary>
        /// Sends the whole favorite-gateways list as one overwrite command; the Task is returned
        /// unawaited, so a send failure surfaces when the caller awaits it.
        /// </summary>
        public Task Overwrite(List<string> newValue)
        {
            return _messagingClient.Command(new CalsaTra.ServiceContracts.Settings.AppMessages.OverwriteFavoriteGatewaysSettingCmd() { NewValue = newValue });
        }

        /// <summary>
        /// The only async member, because the query's reply has to be mapped back into the domain
        /// conflict type after it arrives.
        /// </summary>
        public async Task<Domain2.Settings.VpnProtocol.ProtocolChangeConflict> GetConflict(Domain2.Settings.VpnProtocol.VpnProtocolSettingSelection newVpnProtocolSetting)
        {
            var dto = await _messagingClient.Query<CalsaTra.ServiceContracts.Settings.AppMessages.GetVpnProtocolChangeConflictQuery, ServiceContracts.Settings.ProtocolChangeConflict>(
                new CalsaTra.ServiceContracts.Settings.AppMessages.GetVpnProtocolChangeConflictQuery()
                {
                    VpnProtocolSettingSelection = MapHelper.Map(newVpnProtocolSetting)
                });

            return MapHelper.Map(dto);
        }

        /// <summary>
        /// Takes a conflict value such as the one GetConflict returns for the same selection, but
        /// does not itself require that GetConflict ran first; both values are mapped and sent in
        /// one command.
        /// </summary>
        public Task SetVpnProtocol(Domain2.Settings.VpnProtocol.VpnProtocolSettingSelection newVpnProtocolSetting, Domain2.Settings.VpnProtocol.ProtocolChangeConflict protocolChangeConflict)
        {
            return _messagingClient.Command(
                new CalsaTra.ServiceContracts.Settings.AppMessages.SetVpnProtocolSettingCmd()
                {
                    NewValue = MapHelper.Map(newVpnProtocolSetting),
                    ProtocolChangeConflict = MapHelper.Map(protocolChangeConflict)
                });
        }

        /// <summary>
        /// Add and Remove each send one trusted-network SSID per command rather than the whole
        /// list.
        /// </summary>
        public Task Add(string ssid)
        {
            return _messagingClient.Command(new CalsaTra.ServiceContracts.Settings.AppMessages.AddTrustedNetworkCmd() { Ssid = ssid });
        }

        public Task Remove(string ssid)
        {
            return _messagingClient.Command(new CalsaTra.ServiceContracts.Settings.AppMessages.RemoveTrustedNetworkCmd() { Ssid = ssid });
        }

        /// <summary>
        /// The WiFi and app-start auto-connect switches go to separate commands even though both
        /// interfaces sit in the AutoConnect namespace.
        /// </summary>
        Task Domain2.Settings.AutoConnect.IIsWiFiAutoConnectEnabledSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetWiFiAutoConnectSettingCmd() { NewValue = newValue });
        }

        Task Domain2.Settings.AutoConnect.IIsAppStartAutoConnectEnabledSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetAppStartAutoConnectSettingCmd() { NewValue = newValue });
        }

        Task Domain2.Settings.AutoConnect.IAutoConnectToGatewaySetting.Overwrite(Option<Domain2.Gateways.Gateway> newValue)
        {
            // An empty option sends a null GatewayId; a present gateway sends only its Identifier,
            // not the rest of the gateway object.
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetAutoConnectGatewaySettingCmd()
            {
                GatewayId = newValue.HasValue ? newValue.Value.Identifier : null
            });
        }

        Task Domain2.Settings.LanAccess.ILanAccessSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetIsLanAccessEnabledSettingCmd() { NewValue = newValue });
        }

        Task Domain2.Settings.KillSwitch.IIsKillSwitchEnabledSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetIsKillSwitchEnabledSettingCmd() { NewValue = newValue });
        }

        Task Domain2.Settings.ThreatBlock.IThreatBlockSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetIsThreatBlockEnabledSettingCmd() { NewValue = newValue });
        }

        Task Domain2.Settings.AutoStart.IIsAutoStartEnabledSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetIsAutoStartEnabledSettingCmd() { NewValue = newValue });
        }        

        Task Domain2.Settings.VpnNotifications.IAreVpnNotificationsEnabledSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetAreVpnNotificationsEnabledSettingCmd() { NewValue = newValue });
        }

        Task Domain2.Settings.AlwaysOnVpn.IAlwaysOnVpnSetting.Overwrite(bool newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetAlwaysOnVpnSettingCmd() { NewValue = newValue });
        }

        /// <summary>
        /// Unlike the bool overwrites, this one sends a string value as the NewValue of the DNS
        /// name command.
        /// </summary>
        Task Domain2.Settings.SmartAccess.ISmartAccessOnlineSettings.Overwrite(string newValue)
        {
            return _messagingClient.Command(new ServiceContracts.Settings.AppMessages.SetSmartAccessDnsNameCmd() { NewValue = newValue });
        }
    }
}
