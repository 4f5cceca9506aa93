// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.OpenVPNNetworkSdk;

/// <summary>
/// One connection: credentials, server, transport, DNS, split tunnel routes and the caller's tag;
/// the server, the transport and the tag are what the manager reads.
/// </summary>
public class OpenVpnConnectionConfig<T>
{
    public OpenVpnConnectionConfig(string user, string password, string serverIp, TransportProtocol protocol,
        T connectionAttempt, Option<IPAddress> dns1, Option<IPAddress> dns2, IEnumerable<(IPAddress address, byte prefixLength)> routes,
        SplitTunnelMode splitTunnelMode, bool hasCustomDns)
    {
        ServerIp = serverIp;
        Protocol = protocol;
        ConnectionAttempt = connectionAttempt;
    }

    public string ServerIp { get; }

    public TransportProtocol Protocol { get; }

    public T ConnectionAttempt { get; }
}
