/*
 * Persisted per-user settings record that the setting classes read and write one property at a
 * time.
 */
using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Settings
{
    public class SettingsModel
    {
        /// <summary>
        /// A null nullable flag means no value has been stored for that setting.
        /// </summary>
        public bool? IsAppAutoConnectEnabled { get; set; }
        public bool? IsWiFiAutoConnectEnabled { get; set; }
        public int? AutoConnectToGatewayId { get; set; }
        public GatewayData? AutoConnectToGateway { get; set; }
        public VpnProtocolSettingSelection SelectedVpnProtocol { get; set; }
        public bool? IsKillSwitchEnabled { get; set; }
        public bool? IsThreatBlockEnabled { get; set; }
        public bool? IsAlwaysOnVpnEnabled { get; set; }
        /// <summary>
        /// The list fields start empty rather than null on a new model.
        /// </summary>
        public List<string> TrustedNetworks { get; set; } = new();
        public List<int> FavoriteGatewaysIds { get; set; } = new();
        public List<string> FavoriteGatewaysIdentifiers { get; set; } = new();
        /// <summary>
        /// A model with no stored value reports notifications as enabled.
        /// </summary>
        public bool AreVpnNotificationsEnabled { get; set; } = true;
        public bool? IsThreatProtectEnabled { get; set; }
        public SmartAccessInfo SmartAccess { get; set; } = new();
        /// <summary>
        /// Holds the property names of settings forced locally, such as "IsKillSwitchEnabled".
        /// </summary>
        public List<string> ForcedLocally { get; set; } = new();
        public bool? IsLanAccessEnabled { get; set; }
    }
}
