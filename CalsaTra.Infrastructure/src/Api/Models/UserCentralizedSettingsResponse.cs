/*
 * Data shape for a set of user settings: mostly BoolSetting values, one AutoConnectSetting and a
 * trusted Wi-Fi setting. WiFiSettingDto adds a network list to ForceableSetting. Each
 * RemoteWiFiInfoDto describes one network by SSID, a list of BSSIDs, security type as text,
 * default gateway IP, device address range as a Cidr, and DNS servers.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.Api.Models
{
    public class UserCentralizedSettingsResponse
    {
        public BoolSetting AutoUpdates { get; set; }
        public BoolSetting TwoFactorAuth { get; set; }
        public BoolSetting DownloadProtection { get; set; }
        public BoolSetting SmartAccess { get; set; }
        public BoolSetting AlwaysOnVpn { get; set; }
        public BoolSetting KillSwitch { get; set; }
        public BoolSetting WebProtect { get; set; }
        public BoolSetting DeviceSecurityPosture { get; set; }
        public BoolSetting LanAccess { get; set; }
        public AutoConnectSetting AutoConnect { get; set; }
        public BoolSetting AutoLaunch { get; set; }
        public WiFiSettingDto TrustedWifiNetworks { get; set; }
    }

    public class WiFiSettingDto : ForceableSetting
    {
        public System.Collections.Generic.IEnumerable<RemoteWiFiInfoDto> Networks { get; set; }
    }

    public class RemoteWiFiInfoDto
    {
        public string Ssid { get; set; }
        public System.Collections.Generic.List<string> Bssid { get; set; }
        public string SecurityType { get; set; }
        public string DefaultGatewayIp { get; set; }
        public Cidr DeviceIpRange { get; set; }
        public System.Collections.Generic.List<string> DnsServers { get; set; }
    }
}
