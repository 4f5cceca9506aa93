/*
 * Holds what one tunnel connection needs: the constructor copies the server address and key, the
 * client private key, a caller-chosen tag and the split-tunnel routes and mode into get-only
 * properties, so a config cannot change after it is built.
 */
using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace DalnoTro.ValsaLiaNetworkSdk;

/// <summary>
/// What Connect needs of a tunnel; the tunnel sets no DNS servers or client address, so those are not kept.
/// </summary>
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
        Tag = tag;
        // The route sequence is stored as given, not copied, so a deferred query passed in runs
        // again each time the routes are enumerated.
        SplitTunnelRoutes = splitTunnelRoutes;
        SplitTunnelMode = splitTunnelMode;
    }

    public string ServerIp { get; }
    public string ServerPublicKey { get; }
    public string ClientPrivateKey { get; }
    /// <summary>
    /// The tag is stored and returned unchanged, and this class puts no constraint on T.
    /// </summary>
    public T Tag { get; }
    public IEnumerable<(IPAddress address, byte netMask)> SplitTunnelRoutes { get; }
    public SplitTunnelMode SplitTunnelMode { get; }
}
