using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.ValsaLiaNetworkSdk;

public class ValsaLiaConnectionConfig<T>
{
    public ValsaLiaConnectionConfig(
        string serverIp,
        string serverPublicKey,
        string clientPrivateKey,
        string clientPublicKey,
        T tag,
        Option<IPAddress> primaryDns,
        Option<IPAddress> secondaryDns,
        Option<IPAddress> clientVpnIp,
        IEnumerable<(IPAddress address, byte netMask)> splitTunnelRoutes,
        SplitTunnelMode splitTunnelMode)
    {
        ServerIp = serverIp;
        ServerPublicKey = serverPublicKey;
        ClientPrivateKey = clientPrivateKey;
        ClientPublicKey = clientPublicKey;
        Tag = tag;
        PrimaryDns = primaryDns;
        SecondaryDns = secondaryDns;
        ClientVpnIp = clientVpnIp;
        SplitTunnelRoutes = splitTunnelRoutes;
        SplitTunnelMode = splitTunnelMode;
    }

    public string ServerIp { get; }
    public string ServerPublicKey { get; }
    public string ClientPrivateKey { get; }
    public string ClientPublicKey { get; }
    public T Tag { get; }
    public Option<IPAddress> PrimaryDns { get; }
    public Option<IPAddress> SecondaryDns { get; }
    public Option<IPAddress> ClientVpnIp { get; }
    public IEnumerable<(IPAddress address, byte netMask)> SplitTunnelRoutes { get; }
    public SplitTunnelMode SplitTunnelMode { get; }
}
