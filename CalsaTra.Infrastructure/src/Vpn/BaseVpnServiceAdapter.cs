/*
 * Converts between the domain VPN models and the service-contract models that cross the service
 * channel, for the adapters that derive from this class. Outbound, a domain connection attempt
 * plus DNS servers becomes a contract ConnectionAttemptInfo. Inbound, a contract connection plus
 * the name of the user who last started it becomes VpnStateEventArgs, and contract attempt info
 * becomes an optional domain value. Each enum conversion is a closed switch that throws on any
 * value it does not list, so a member added to either side's enum must be mapped here in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Os;
using CalsaTra.ServiceContracts.Vpn.Models;
using GatewayType = CalsaTra.ServiceContracts.Vpn.Models.GatewayType;
using Route = CalsaTra.ServiceContracts.Vpn.Models.Route;
using SplitTunnelMode = CalsaTra.ServiceContracts.Vpn.Models.SplitTunnelMode;
using VpnConnection = CalsaTra.ServiceContracts.Vpn.Models.VpnConnection;
using VpnError = CalsaTra.Domain.Vpn.Models.VpnError;
using VpnErrorDto = CalsaTra.ServiceContracts.Vpn.Models.VpnError;
using VpnProtocol = CalsaTra.Domain.Api.Models.VpnTechnology;
using VpnState = CalsaTra.Domain.Vpn.Models.VpnState;
using VpnStateEventArgs = CalsaTra.Domain.Vpn.Models.VpnStateEventArgs;
using VpnTechnologyDto = CalsaTra.ServiceContracts.Vpn.Models.VpnTechnology;
using SplitTunnelingType = CalsaTra.Domain.Api.Models.SplitTunnelingType;
using ConnectionAttemptInfo = CalsaTra.ServiceContracts.Vpn.Models.ConnectionAttemptInfo;

namespace CalsaTra.Infrastructure.Vpn;

public abstract class BaseVpnServiceAdapter(ICurrentOsUsername currentOsUsername)
{
    protected readonly ICurrentOsUsername CurrentOsUsername = currentOsUsername;

    /// <summary>
    /// Treats a missing initiator as belonging to the current user, so null or empty gives true.
    /// Otherwise the name must equal CurrentOsUsername.Username under C# string equality, which is
    /// ordinal and case-sensitive: with current user userA, initiator userA gives true, while USERA
    /// or userB gives false.
    /// </summary>
    protected bool Map(string lastInitiatorWindowsUsername)
    {
        return string.IsNullOrEmpty(lastInitiatorWindowsUsername) ||
               lastInitiatorWindowsUsername == CurrentOsUsername.Username;
    }

    /// <summary>
    /// Builds the contract attempt sent with a connect request. The DNS hosts come from dnsServers
    /// rather than from the attempt itself. Enums and routes go through the private converters
    /// below, so an unlisted gateway type or technology throws here before anything is sent.
    /// </summary>
    protected static ConnectionAttemptInfo Map(Domain.Vpn.Models.ConnectionAttemptInfo g, DnsServers dnsServers)
    {
        return new ConnectionAttemptInfo
        {
            GatewayId = g.GatewayId,
            Type = Map(g.Type),
            DisplayName = g.DisplayName,
            Ip = g.Ip,
            VpnProtocol = MapTechnology(g.VpnProtocol),
            ConnectAttemptId = g.ConnectAttemptId,
            Hostname = g.Hostname,
            ClientVpnLocalIp = (IPAddress)g.ClientVpnLocalIp,
            DnsHost = (IPAddress)dnsServers.PrimaryDns,
            AlternativeDnsHost = (IPAddress)dnsServers.SecondaryDns,
            Routes = Map(g.SplitTunnelRoutesThroughVpn),
            SplitTunnelMode = Map(g.SplitTunnelingType),
        };
    }

    /// <summary>
    /// Combines three conversions: the connection state, which throws for anything other than
    /// connected, connecting or standby; the initiator check above; and the server info.
    /// InternalStateName passes through unchanged.
    /// </summary>
    protected VpnStateEventArgs Map(VpnConnection c, string lastInitiatorWindowsUsername)
    {
        return new VpnStateEventArgs(Map(c.ConnectionState), Map(lastInitiatorWindowsUsername), Map(c.Server),
            c.InternalStateName);
    }

    /// <summary>
    /// A null contract attempt yields None instead of a value. Otherwise a null route array becomes
    /// an empty list and a null split-tunnel mode stays null.
    /// </summary>
    protected static DalnoTro.Utils.Option<Domain.Vpn.Models.ConnectionAttemptInfo>
        Map(ConnectionAttemptInfo g)
    {
        return g == null
            ? DalnoTro.Utils.Option<Domain.Vpn.Models.ConnectionAttemptInfo>.None
            : new Domain.Vpn.Models.ConnectionAttemptInfo(g.ConnectAttemptId, g.GatewayId, Map(g.Type),
                g.DisplayName, g.Ip, MapTransportProtocol(g.VpnProtocol), g.Hostname, g.ClientVpnLocalIp,
                Map(g.Routes), Map(g.SplitTunnelMode));
    }

    /// <summary>
    /// Only the three listed contract errors map to domain errors; any other value throws
    /// NotImplementedException, and the message names that value.
    /// </summary>
    protected static VpnError Map(VpnErrorDto e)
    {
        return e switch
        {
            VpnErrorDto.NoError => VpnError.NoError,
            VpnErrorDto.AccessTokenMismatch => VpnError.AccessTokenMismatch,
            VpnErrorDto.Unknown => VpnError.Unknown,
            _ => throw new NotImplementedException(string.Format("Got unknown VpnError: {0}.", e))
        };
    }

    private static GatewayType Map(Domain.Api.Models.GatewayType t)
    {
        return t switch
        {
            Domain.Api.Models.GatewayType.Vpn => GatewayType.Vpn,
            Domain.Api.Models.GatewayType.MeshnetPeer => GatewayType.MeshnetPeer,
            _ => throw new NotImplementedException(string.Format("Got unknown GatewayType: {0}.", t))
        };
    }

    /// <summary>
    /// Unknown protocols throw ArgumentException here, unlike the gateway and state converters,
    /// which throw NotImplementedException.
    /// </summary>
    private static VpnTechnologyDto MapTechnology(VpnProtocol protocol)
    {
        return protocol switch
        {
            VpnProtocol.ValsaLia => VpnTechnologyDto.ValsaLia,
            VpnProtocol.OpenVpnUdp => VpnTechnologyDto.OpenVpnUdp,
            VpnProtocol.OpenVpnTcp => VpnTechnologyDto.OpenVpnTcp,
            _ => throw new ArgumentException(string.Format("Got unknown VpnProtocol: {0}.", protocol))
        };
    }

    private static VpnState Map(VpnConnection.State s)
    {
        return s switch
        {
            VpnConnection.State.CONNECTED => VpnState.Connected,
            VpnConnection.State.CONNECTING => VpnState.Connecting,
            VpnConnection.State.STANDBY => VpnState.Standby,
            _ => throw new NotImplementedException(string.Format("Got unknown VpnState: {0}.", s))
        };
    }

    private static Domain.Api.Models.GatewayType Map(GatewayType t)
    {
        return t switch
        {
            GatewayType.Vpn => Domain.Api.Models.GatewayType.Vpn,
            GatewayType.MeshnetPeer => Domain.Api.Models.GatewayType.MeshnetPeer,
            _ => throw new NotImplementedException(string.Format("Got unknown GatewayType: {0}.", t))
        };
    }

    private static VpnProtocol MapTransportProtocol(VpnTechnologyDto t)
    {
        return t switch
        {
            VpnTechnologyDto.ValsaLia => VpnProtocol.ValsaLia,
            VpnTechnologyDto.OpenVpnUdp => VpnProtocol.OpenVpnUdp,
            VpnTechnologyDto.OpenVpnTcp => VpnProtocol.OpenVpnTcp,
            _ => throw new ArgumentException(string.Format("Got unknown VpnTechnology: {0}.", t))
        };
    }

    /// <summary>
    /// Copies each route's destination and mask length into a new contract Route and materialises
    /// the result as an array.
    /// </summary>
    private static Route[] Map(IEnumerable<Domain.Api.Models.Route> routes)
    {
        return routes.Select(r => new Route { Destination = r.Destination, NetMaskLength = r.NetMaskLength })
            .ToArray();
    }

    /// <summary>
    /// The null-conditional together with ?? [] turns a null contract array into an empty
    /// collection, so this path never hands null routes to the domain attempt.
    /// </summary>
    private static IEnumerable<Domain.Api.Models.Route> Map(Route[] routes)
    {
        return routes?.Select(r => new Domain.Api.Models.Route(r.Destination, r.NetMaskLength))
            .ToArray() ?? [];
    }

    /// <summary>
    /// Null means the attempt has no split-tunnelling setting and passes through as null.
    /// ExcludeRoutes maps to Exclude, and IncludeRoutes maps to Include.
    /// </summary>
    private static SplitTunnelMode? Map(SplitTunnelingType? splitTunnelingType)
    {
        return splitTunnelingType switch
        {
            null => null,
            SplitTunnelingType.ExcludeRoutes => SplitTunnelMode.Exclude,
            SplitTunnelingType.IncludeRoutes => SplitTunnelMode.Include,
            _ => throw new ArgumentException(string.Format("Got unknown SplitTunnelingType: {0}.",
                splitTunnelingType))
        };
    }

    /// <summary>
    /// Inverse of the converter above, with the same null pass-through.
    /// </summary>
    private static SplitTunnelingType? Map(SplitTunnelMode? splitTunnelMode)
    {
        return splitTunnelMode switch
        {
            null => null,
            SplitTunnelMode.Exclude => SplitTunnelingType.ExcludeRoutes,
            SplitTunnelMode.Include => SplitTunnelingType.IncludeRoutes,
            _ => throw new ArgumentException(string.Format("Got unknown SplitTunnelMode: {0}.", splitTunnelMode))
        };
    }
}
