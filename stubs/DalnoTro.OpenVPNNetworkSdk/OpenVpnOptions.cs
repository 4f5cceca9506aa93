// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
using System;

namespace DalnoTro.OpenVPNNetworkSdk;

/// <summary>
/// Settings of the OpenVPN engine and of the TAP adapter it uses.
/// </summary>
public class OpenVpnOptions
{
    public OpenVpnOptions(string tapHardwareId, string adapterName, string adapterGuid, int retryCount = 1,
        TimeSpan? connectTimeout = null, bool ipStackEventForcingEnabled = false, string openVpnExePath = null,
        int logLevel = 3)
    {
        TapHardwareId = tapHardwareId;
        AdapterName = adapterName;
        AdapterGuid = adapterGuid;
    }

    public string TapHardwareId { get; }

    public string AdapterName { get; }

    public string AdapterGuid { get; }
}
