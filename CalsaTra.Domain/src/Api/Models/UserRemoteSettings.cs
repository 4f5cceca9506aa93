namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// The settings document of older versions; only looked up to migrate it away.
    /// </summary>
    public class UserRemoteSettings
    {
        public bool AutoUpdatesEnabled { get; set; }
        public bool ForceAutoUpdates { get; set; }
        public bool ForceMfa { get; set; }
        public bool ForceThreatBlock { get; set; }
        public bool DeviceSecurityPosture { get; set; }
        public bool IsSmartAccessEnabled { get; set; }
        public bool ForceAlwaysOnVpn { get; set; }
        public bool ForceThreatProtect { get; set; }
        public bool ForceLanAccessAllowed { get; set; }
    }
}
