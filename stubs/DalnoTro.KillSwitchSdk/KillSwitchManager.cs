// Stand-in for the maker's DalnoTro.KillSwitchSdk library: only the members this repository calls; it records what it would block and sets no firewall rule.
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
    private readonly Action<string> _log;
    private readonly object _lock = new();

    /// <param name="tapAdapterName">The OpenVPN TAP adapter.</param>
    /// <param name="secondAdapterName">Another VPN adapter, or null when there is none.</param>
    /// <param name="valsaLiaAdapterName">The ValsaLia adapter.</param>
    /// <param name="log">Receives a line for every change.</param>
    public KillSwitchManager(string tapAdapterName, string secondAdapterName, string valsaLiaAdapterName, Action<string> log)
    {
        VpnAdapterNames = new[] { tapAdapterName, secondAdapterName, valsaLiaAdapterName }.Where(n => n != null).ToArray();
        _log = log;
    }

    /// <summary>The adapters whose traffic is never blocked.</summary>
    public IReadOnlyList<string> VpnAdapterNames { get; }

    public bool IsBlocking { get; private set; }

    public IReadOnlyList<string> WhitelistedApps { get; private set; } = Array.Empty<string>();

    public bool IsLanAccessEnabled { get; private set; }

    public void BlockNonVpnTraffic(List<string> whitelistedApps, bool isLanAccessEnabled)
    {
        lock (_lock)
        {
            WhitelistedApps = (whitelistedApps ?? new List<string>()).ToArray();
            IsLanAccessEnabled = isLanAccessEnabled;
            IsBlocking = true;
        }

        _log?.Invoke($"Blocking traffic outside {string.Join(", ", VpnAdapterNames)}; allowed apps: {string.Join(", ", WhitelistedApps)}; LAN access: {isLanAccessEnabled}.");
    }

    public void StopBlockingTraffic()
    {
        lock (_lock)
        {
            IsBlocking = false;
            WhitelistedApps = Array.Empty<string>();
            IsLanAccessEnabled = false;
        }

        _log?.Invoke("Stopped blocking traffic.");
    }
}
