// Stand-in for the SimpleWifi library (Windows WLAN API): only the members this repository calls.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using System.Text.Json;
using SimpleWifi.Win32.Interop;

namespace SimpleWifi.Win32
{
    /// <summary>
    /// Reads the Wi-Fi state from the JSON file named by CALSATRA_WIFI_FILE, again on every new
    /// client, so a run can change networks by editing the file. Without the variable or the file
    /// there is no Wi-Fi interface. File shape:
    /// {"interface": "wlan0", "ssid": "Office", "bssid": "aa:bb:cc:dd:ee:ff", "profile": "Office",
    ///  "auth": "RSNA_PSK", "cipher": "CCMP", "profiles": {"Office": "Office"}};
    /// no "ssid" means the interface is disconnected, "interface" names the network interface
    /// whose addresses are reported, "auth"/"cipher" take a name or the WLAN API number, and
    /// "profiles" maps saved profile names to their SSID.
    /// </summary>
    public class WlanClient
    {
        private const string FileVariable = "CALSATRA_WIFI_FILE";

        public WlanClient()
        {
            var path = Environment.GetEnvironmentVariable(FileVariable);
            Interfaces = string.IsNullOrEmpty(path) || !File.Exists(path)
                ? Array.Empty<WlanInterface>()
                : new[] { new WlanInterface(JsonDocument.Parse(File.ReadAllText(path)).RootElement.Clone()) };
        }

        public WlanInterface[] Interfaces { get; }
    }

    public class WlanInterface
    {
        private readonly JsonElement _state;

        internal WlanInterface(JsonElement state)
        {
            _state = state;
        }

        public WlanInterfaceState InterfaceState =>
            Text("ssid") != null ? WlanInterfaceState.Connected : WlanInterfaceState.Disconnected;

        public WlanConnectionAttributes CurrentConnection
        {
            get
            {
                var ssid = Encoding.UTF8.GetBytes(Text("ssid") ?? string.Empty);
                return new WlanConnectionAttributes
                {
                    profileName = Text("profile") ?? Text("ssid"),
                    wlanAssociationAttributes = new WlanAssociationAttributes
                    {
                        dot11Ssid = new Dot11Ssid { SSID = ssid, SSIDLength = (uint)ssid.Length },
                        dot11Bssid = Text("bssid") is { } bssid ? PhysicalAddress.Parse(bssid.Replace(':', '-')).GetAddressBytes() : null,
                    },
                    wlanSecurityAttributes = new WlanSecurityAttributes
                    {
                        dot11AuthAlgorithm = Enum.Parse<Dot11AuthAlgorithm>(Text("auth") ?? nameof(Dot11AuthAlgorithm.IEEE80211_Open)),
                        dot11CipherAlgorithm = Enum.Parse<Dot11CipherAlgorithm>(Text("cipher") ?? nameof(Dot11CipherAlgorithm.None)),
                    },
                };
            }
        }

        public NetworkInterface NetworkInterface =>
            NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(ni => ni.Name == Text("interface"));

        public WlanProfileInfo[] GetProfiles()
        {
            return Profiles().Select(p => new WlanProfileInfo { profileName = p.Name }).ToArray();
        }

        public string GetProfileXml(string profileName)
        {
            var ssid = Profiles().First(p => p.Name == profileName).Value.GetString();
            var hex = Convert.ToHexString(Encoding.UTF8.GetBytes(ssid));
            return "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
                   $"<name>{SecurityElement.Escape(profileName)}</name><SSIDConfig><SSID><hex>{hex}</hex>" +
                   $"<name>{SecurityElement.Escape(ssid)}</name></SSID></SSIDConfig></WLANProfile>";
        }

        private JsonProperty[] Profiles() =>
            _state.TryGetProperty("profiles", out var profiles) ? profiles.EnumerateObject().ToArray() : Array.Empty<JsonProperty>();

        private string Text(string name) =>
            _state.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null ? value.ToString() : null;
    }
}
