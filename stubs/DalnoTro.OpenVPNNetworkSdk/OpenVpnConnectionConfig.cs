// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.OpenVPNNetworkSdk;

/// <summary>
/// One connection: credentials, server, transport, DNS, split tunnel routes and the caller's tag.
/// </summary>
public class OpenVpnConnectionConfig<T>
{
    public OpenVpnConnectionConfig(string user, string password, string serverIp, TransportProtocol protocol,
        T connectionAttempt, Option<IPAddress> dns1, Option<IPAddress> dns2, IEnumerable<(IPAddress address, byte prefixLength)> routes,
        SplitTunnelMode splitTunnelMode, bool hasCustomDns)
    {
        User = user;
        Password = password;
        ServerIp = serverIp;
        Protocol = protocol;
        ConnectionAttempt = connectionAttempt;
        Dns1 = dns1;
        Dns2 = dns2;
        Routes = routes;
        SplitTunnelMode = splitTunnelMode;
        HasCustomDns = hasCustomDns;
    }

    public string User { get; }

    public string Password { get; }

    public string ServerIp { get; }

    public TransportProtocol Protocol { get; }

    public T ConnectionAttempt { get; }

    public Option<IPAddress> Dns1 { get; }

    public Option<IPAddress> Dns2 { get; }

    public IEnumerable<(IPAddress address, byte prefixLength)> Routes { get; }

    public SplitTunnelMode SplitTunnelMode { get; }

    public bool HasCustomDns { get; }
}
