/*
 * Persisted settings record keyed by a string Id through IId. Several toggles are nullable bools,
 * so an unset choice stays distinct from an explicit false. Kill switch and VPN notifications
 * default to true, and every list and SmartAccess start as new objects rather than null.
 */
using System.Collections.Generic;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Settings
{
    public class SettingsModel : IId<string>
    {
        public string Id { get; set; }

        public bool? IsAppAutoConnectEnabled { get; set; }
        public bool? IsWiFiAutoConnectEnabled { get; set; }
        /// <summary>
        /// The auto-connect gateway appears both as this plain nullable Id and as the GatewayData
        /// object below, which also holds a string Identifier.
        /// </summary>
        public int? AutoConnectToGatewayId { get; set; }
        public GatewayData AutoConnectToGateway { get; set; }
        public VpnProtocolSettingSelection SelectedVpnProtocol { get; set; }
        public bool IsKillSwitchEnabled { get; set; } = true;
        public bool AreVpnNotificationsEnabled { get; set; } = true;
        public List<string> TrustedNetworks { get; set; } = new();
        public bool? IsThreatBlockEnabled { get; set; }
        public bool? IsAlwaysOnVpnEnabled { get; set; }
        public bool? IsThreatProtectEnabled { get; set; }
        public bool? IsLanAccessEnabled { get; set; }
        public List<int> FavoriteGatewaysIds { get; set; } = new();
        public List<string> FavoriteGatewaysIdentifiers { get; set; } = new();
        public SmartAccessInfo SmartAccess { get; set; } = new();
        public List<string> ForcedLocally { get; set; } = new();
    }
}
