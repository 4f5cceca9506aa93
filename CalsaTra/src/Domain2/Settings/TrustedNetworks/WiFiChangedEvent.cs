/*
 * Event with the current SSID as an Option, which may be empty, and whether that network is
 * trusted.
 */
using JetBrains.Annotations;
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.TrustedNetworks;

public class WiFiChangedEvent
{
    public WiFiChangedEvent(Option<string> ssid, bool isTrusted)
    {
        Ssid = ssid;
        IsTrusted = isTrusted;
    }
        
    public Option<string> Ssid { get; }
    public bool IsTrusted { get; }
}
