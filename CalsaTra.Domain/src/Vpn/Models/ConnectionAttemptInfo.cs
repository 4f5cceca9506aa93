/*
 * Immutable description of one VPN connection attempt: the gateway, the chosen server's address,
 * protocol, hostname and local VPN IP, its split-tunnel routes, an attempt counter and whether the
 * protocol is preferred. Equals and GetHashCode give full value equality over every property,
 * while IsToSameServer and IsSameConnectionAttempt both delegate to EqualsServerPart, which
 * compares only the server-related subset; the latter also requires matching attempt ids.
 */
using CalsaTra.Domain.Api.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Vpn.Models
{
    public class ConnectionAttemptInfo : IEquatable<ConnectionAttemptInfo>
    {
        public ConnectionAttemptInfo(int connectAttemptId,
            string gatewayId,
            GatewayType type,
            string displayName,
            IPAddress ip,
            VpnTechnology vpnTechnology,
            string hostname,
            Option<IPAddress> clientVpnLocalIp,
            IEnumerable<Route> splitTunnelRoutesThroughVpn,
            SplitTunnelingType? splitTunnelingType,
            bool isPreferredProtocol)
        {
            ConnectAttemptId = connectAttemptId;
            GatewayId = gatewayId;
            Type = type;
            // Display name, IP, hostname and route list are required and throw
            // ArgumentNullException when null; gateway id, local VPN IP and split-tunneling type
            // may be absent.
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            Ip = ip ?? throw new ArgumentNullException(nameof(ip));
            VpnProtocol = vpnTechnology;
            Hostname = hostname ?? throw new ArgumentNullException(nameof(hostname));
            ClientVpnLocalIp = clientVpnLocalIp;
            // The route sequence is stored as given and enumerated again by ToString, Equals,
            // GetHashCode and EqualsServerPart, so a lazy sequence is re-evaluated on each call.
            SplitTunnelRoutesThroughVpn = splitTunnelRoutesThroughVpn ?? throw new ArgumentNullException(nameof(splitTunnelRoutesThroughVpn));
            IsPreferredProtocol = isPreferredProtocol;
            SplitTunnelingType = splitTunnelingType;
        }

        public int ConnectAttemptId { get; }
        public string GatewayId { get; }
        public GatewayType Type { get; }
        public string DisplayName { get; }
        public IPAddress Ip { get; }
        public VpnTechnology VpnProtocol { get; }
        public string Hostname { get; }
        public Option<IPAddress> ClientVpnLocalIp { get; }
        public IEnumerable<Route> SplitTunnelRoutesThroughVpn { get; }
        public bool IsPreferredProtocol { get; }
        public SplitTunnelingType? SplitTunnelingType { get; }

        public override string ToString()
        {
            // The route list appears only as its count, so three routes print as 3.
            return $"{DisplayName} [{Type}|{VpnProtocol}|{IsPreferredProtocol}] " +
                $"({ConnectAttemptId}:{GatewayId}:{Hostname}:{ClientVpnLocalIp}:{SplitTunnelRoutesThroughVpn.Count()}:{SplitTunnelingType})";
        }

        /// <summary>
        /// Matches a Server on IP, technology, hostname, local VPN IP, route order and split-tunnel
        /// type only; gateway, display name, attempt id and preference flag are ignored, and a null
        /// server yields false.
        /// </summary>
        public bool IsToSameServer(Server server)
        {
            return server != null && EqualsServerPart(server.Ip,
                server.Technology,
                server.Hostname,
                server.ClientVpnLocalIp,
                server.SplitTunnelRoutesThroughVpn,
                server.SplitTunnelingType);
        }

        /// <summary>
        /// Same server comparison plus the attempt id, so identical server data with ids 3 and 4
        /// counts as a different attempt.
        /// </summary>
        public bool IsSameConnectionAttempt(ConnectionAttemptInfo other)
        {
            return other != null && EqualsServerPart(other.Ip,
                    other.VpnProtocol,
                    other.Hostname,
                    other.ClientVpnLocalIp,
                    other.SplitTunnelRoutesThroughVpn,
                    other.SplitTunnelingType) &&
                other.ConnectAttemptId == ConnectAttemptId;
        }

        /// <summary>
        /// Routes are compared in order with SequenceEqual, so the same routes listed in a
        /// different order make two instances unequal.
        /// </summary>
        public bool Equals(ConnectionAttemptInfo other)
        {
            return other != null
                && other.ConnectAttemptId == ConnectAttemptId
                && other.GatewayId == GatewayId
                && other.Type == Type
                && other.DisplayName == DisplayName
                && other.Ip.Equals(Ip)
                && other.VpnProtocol == VpnProtocol
                && other.Hostname == Hostname
                && other.ClientVpnLocalIp.Equals(ClientVpnLocalIp)
                && other.SplitTunnelRoutesThroughVpn.SequenceEqual(SplitTunnelRoutesThroughVpn)
                && other.IsPreferredProtocol == IsPreferredProtocol
                && other.SplitTunnelingType == SplitTunnelingType;
        }

        public override bool Equals(object obj)
        {
            return obj is ConnectionAttemptInfo connectionAttemptInfo && Equals(connectionAttemptInfo);
        }

        public override int GetHashCode()
        {
            // Routes contribute only their count, which stays consistent with Equals because equal
            // sequences have equal counts; the gateway id is the only string that may be null, so
            // it hashes as 0 when null.
            return ConnectAttemptId.GetHashCode()
                ^ (GatewayId?.GetHashCode() ?? 0)
                ^ Type.GetHashCode()
                ^ DisplayName.GetHashCode()
                ^ Ip.GetHashCode()
                ^ VpnProtocol.GetHashCode()
                ^ Hostname.GetHashCode()
                ^ ClientVpnLocalIp.GetHashCode()
                ^ SplitTunnelRoutesThroughVpn.Count()
                ^ IsPreferredProtocol.GetHashCode()
                ^ (SplitTunnelingType?.GetHashCode() ?? 0);
        }

        private bool EqualsServerPart(
            IPAddress ip,
            VpnTechnology vpnProtocol,
            string hostname,
            Option<IPAddress> clientVpnLocalIp,
            IEnumerable<Route> splitTunnelRoutesThroughVpn,
            SplitTunnelingType? splitTunnelingType)
        {
            return Ip.Equals(ip)
                && VpnProtocol == vpnProtocol
                && Hostname == hostname
                && ClientVpnLocalIp.Equals(clientVpnLocalIp)
                && SplitTunnelRoutesThroughVpn.SequenceEqual(splitTunnelRoutesThroughVpn)
                && SplitTunnelingType == splitTunnelingType;
        }
    }
}
