// Stand-in for the maker's DalnoTro.KillSwitchSdk library: only the members this repository calls; it logs what it would block and sets no firewall rule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoTro.KillSwitchSdk;

/// <summary>
/// Blocks all traffic that does not go through one of the VPN adapters, except that of the
/// allowed applications and, when asked, the local network.
/// </summary>
public class KillSwitchManager
{
    private readonly string[] _vpnAdapterNames;
    private readonly Action<string> _log;

    /// <param name="tapAdapterName">The OpenVPN TAP adapter.</param>
    /// <param name="secondAdapterName">Another VPN adapter, or null when there is none.</param>
    /// <param name="valsaLiaAdapterName">The ValsaLia adapter.</param>
    /// <param name="log">Receives a line for every change.</param>
    public KillSwitchManager(string tapAdapterName, string secondAdapterName, string valsaLiaAdapterName, Action<string> log)
    {
        _vpnAdapterNames = new[] { tapAdapterName, secondAdapterName, valsaLiaAdapterName }.Where(n => n != null).ToArray();
        _log = log;
    }

    public void BlockNonVpnTraffic(List<string> whitelistedApps, bool isLanAccessEnabled)
    {
        _log?.Invoke($"Blocking traffic outside {string.Join(", ", _vpnAdapterNames)}; allowed apps: {string.Join(", ", whitelistedApps ?? new List<string>())}; LAN access: {isLanAccessEnabled}.");
    }

    public void StopBlockingTraffic()
    {
        _log?.Invoke("Stopped blocking traffic.");
    }
}
