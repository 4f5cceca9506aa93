// Stand-in for the SimpleWifi library (Windows WLAN API): only the members this repository calls.
using System.Net.NetworkInformation;

namespace SimpleWifi.Win32.Interop
{
    public enum WlanInterfaceState
    {
        Connected = 1,
        Disconnected = 4,
    }

    /// <summary>
    /// Values as the Windows WLAN API numbers them; other algorithms are given by number.
    /// </summary>
    public enum Dot11AuthAlgorithm
    {
        IEEE80211_Open = 1,
        RSNA = 6,
        RSNA_PSK = 7,
    }

    public enum Dot11CipherAlgorithm
    {
        None = 0,
        CCMP = 4,
    }

    public struct Dot11Ssid
    {
        public uint SSIDLength;
        public byte[] SSID;
    }

    public struct WlanAssociationAttributes
    {
        public Dot11Ssid dot11Ssid;
        public byte[] dot11Bssid;

        public PhysicalAddress Dot11Bssid => new PhysicalAddress(dot11Bssid);
    }

    public struct WlanSecurityAttributes
    {
        public Dot11AuthAlgorithm dot11AuthAlgorithm;
        public Dot11CipherAlgorithm dot11CipherAlgorithm;
    }

    public struct WlanConnectionAttributes
    {
        public string profileName;
        public WlanAssociationAttributes wlanAssociationAttributes;
        public WlanSecurityAttributes wlanSecurityAttributes;
    }

    public struct WlanProfileInfo
    {
        public string profileName;
    }
}
