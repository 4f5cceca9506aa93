/*
 * Setting event with an optional trusted Wi-Fi list and a separate remote SSID list. A null remote
 * list becomes an empty one, so RemoteWiFiSsids is never null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.TrustedNetworks;

public class AutoConnectTrustedNetworksChangedEvent : SettingChangedEventBase<List<string>>
{
    public AutoConnectTrustedNetworksChangedEvent(Option<List<string>> trustedWiFis, bool isForced, [CanBeNull] List<string> remoteWiFiSsids)  : base(trustedWiFis, isForced)
    {
        RemoteWiFiSsids = remoteWiFiSsids ?? new();
    }
        
    public List<string> RemoteWiFiSsids { get; }
}
