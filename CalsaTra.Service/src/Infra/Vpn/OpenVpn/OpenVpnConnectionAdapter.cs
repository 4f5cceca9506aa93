/*
 * Connects the domain's VPN abstraction to the OpenVPN SDK manager for the TCP and UDP variants.
 * Domain inputs are turned into an SDK connection config, every SDK call goes through one shared
 * queue whose task the caller awaits, and SDK state and error events are mapped back to domain
 * event args and raised through the main thread's event queue. Connect and Disconnect also raise
 * an emulated state at once, before the SDK call is queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalnoTro.OpenVPNNetworkSdk;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using static CalsaTra.Domain.Vpn.MultiProtocolServerVpn;
#pragma warning disable 67

namespace CalsaTra.Service.Infra.Vpn.OpenVpn;

public class OpenVpnConnectionAdapter : IVpnProtocolAdapter
{
    /// <summary>
    /// Connect, Disconnect and GetCurrentState enqueue their SDK calls here instead of calling the
    /// manager directly.
    /// </summary>
    private readonly AwaitableBlockingTaskRunQueue _sdkCalls = new();
    private readonly OpenVpnManager<ConnectionAttemptInfo> _openVpnManager;
    private readonly ILog _log; 

    public OpenVpnConnectionAdapter(OpenVpnManager<ConnectionAttemptInfo> openVpnManager, IMainThread mainThread, ILog log)
    {
        _openVpnManager = openVpnManager;
        _log = log;
        // Subscribers are not notified on the thread that fired the SDK event; the handler,
        // including the mapping, is scheduled on the main thread.
        _openVpnManager.VpnStateChanged += (_, e) => mainThread.ScheduleInEventQueue(() => StateChanged?.Invoke(this, Map(e)));
        _openVpnManager.ErrorOccurred += (_, e) => mainThread.ScheduleInEventQueue(() => ErrorOccurred?.Invoke(this, Map(e)));
    }

    public event EventHandler<VpnStateEventArgs> StateChanged;
    public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

    public bool CanConnect(VpnTechnology vpnProtocol)
    {
        return vpnProtocol is VpnTechnology.OpenTcp or VpnTechnology.OpenUdp;
    }

    public Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
    {
        var connectionAttempt = server?.ConnectionAttempt;
        // A null server and a server without a connection attempt both throw with the name
        // "server".
        if (connectionAttempt is null)
        {
            throw new ArgumentNullException(nameof(server));
        }

        if (serviceCredentials is null)
        {
            throw new ArgumentNullException(nameof(serviceCredentials));
        }

        if (dnsServers is null)
        {
            throw new ArgumentNullException(nameof(dnsServers));
        }

        // The config is built before any event is raised, so a protocol other than OpenTcp or
        // OpenUdp throws NotImplementedException here and no Connecting state is emitted.
        OpenVpnConnectionConfig<ConnectionAttemptInfo> config = Map(connectionAttempt, serviceCredentials, dnsServers);

        // This emulated state is raised synchronously on the caller's thread, not through the
        // main-thread queue used for SDK events.
        StateChanged?.Invoke(this, VpnStateEventArgs.EmulateState(VpnState.Connecting, server.ConnectionAttempt));
        return _sdkCalls.Enqueue(() => _openVpnManager.Connect(config));
    }

    public Task Disconnect()
    {
        StateChanged?.Invoke(this, VpnStateEventArgs.EmulateState(VpnState.Disconnected, null));
        return _sdkCalls.Enqueue(() => _openVpnManager.Disconnect());
    }

    public async Task<VpnStateEventArgs> GetCurrentState()
    {
        var result = await _sdkCalls.Enqueue(() => _openVpnManager.GetCurrentConnection());
        return Map(result);
    }

    private OpenVpnConnectionConfig<ConnectionAttemptInfo> Map(ConnectionAttemptInfo connectionAttempt, ServiceCredentials serviceCredentials, DnsServers dnsServers)
    {
        // The last argument is true when either DNS server is set, e.g. primary set and secondary
        // empty gives true; a missing split-tunnel type falls back to the enum's default value.
        return new OpenVpnConnectionConfig<ConnectionAttemptInfo>(serviceCredentials.Username, serviceCredentials.Password, connectionAttempt.Ip.ToString(), Map(connectionAttempt.VpnProtocol), connectionAttempt, dnsServers.PrimaryDns, dnsServers.SecondaryDns, Map(connectionAttempt.SplitTunnelRoutesThroughVpn), Map(connectionAttempt.SplitTunnelingType) ?? default(SplitTunnelMode), dnsServers.PrimaryDns.HasValue || dnsServers.SecondaryDns.HasValue);
    }

    /// <summary>
    /// A null route list becomes an empty array; each route becomes its destination and mask
    /// length, e.g. a /24 route yields prefix 24.
    /// </summary>
    private static IEnumerable<(IPAddress address, byte prefixLength)> Map(IEnumerable<Route> routes) => routes?.Select(r => (r.Destination, r.NetMaskLength)).ToArray() ?? Array.Empty<(IPAddress, byte)>();

    private VpnStateEventArgs Map((OpenVpnState State, Option<ConnectionAttemptInfo> ConnectionAttempt) result)
    {
        return new VpnStateEventArgs(Map(result.State), result.ConnectionAttempt, result.State.InternalStateName);
    }

    private TransportProtocol Map(VpnTechnology protocol)
    {
        return protocol switch
        {
            VpnTechnology.OpenUdp => TransportProtocol.Udp,
            VpnTechnology.OpenTcp => TransportProtocol.Tcp,
            _ => throw new NotImplementedException($"Got unknown TransportProtocol {protocol}.")
        };
    }

    private VpnError Map(OpenVpnErrorType type)
    {
        switch (type)
        {
            case OpenVpnErrorType.Other:
                return VpnError.Other;
            case OpenVpnErrorType.Auth:
                return VpnError.AuthenticationError;
            default:
                // Unlike the state and protocol mappings, an unknown error type does not throw; it
                // is logged and reported as a generic error.
                _log.Info($"Got error of unexpected OpenVpnErrorType {type}. Mapping to Other.");
                return VpnError.Other;
        }
    }

    /// <summary>
    /// Any connection state other than these three throws, so an unrecognised SDK state fails while
    /// its event is being mapped.
    /// </summary>
    private VpnState Map(OpenVpnState state) => state.ConnectionState switch
    {
        OpenVpnState.State.Connected => VpnState.Connected,
        OpenVpnState.State.Connecting => VpnState.Connecting,
        OpenVpnState.State.Disconnected => VpnState.Disconnected,
        _ => throw new NotImplementedException($"Got unknown connection state: {state}.")
    };

    private static SplitTunnelMode? Map(SplitTunnelingType? splitTunnelMode) => splitTunnelMode switch
    {
        SplitTunnelingType.Exclude => SplitTunnelMode.Inverse,
        SplitTunnelingType.Include => SplitTunnelMode.Basic,
        null => default(SplitTunnelMode?),
        _ => throw new NotImplementedException($"Got unknown SplitTunnelMode {splitTunnelMode}.")
    };

    /// <summary>
    /// The second constructor argument is always null; only the type, description and attempt come
    /// from the SDK.
    /// </summary>
    private VpnErrorEventArgs Map((OpenVpnErrorType Type, string Description, Option<ConnectionAttemptInfo> ConnectionAttempt) e) => new(Map(e.Type), null, e.Description, e.ConnectionAttempt);
}
