/*
 * A VPN server with its address, technology, key, host name, coordinate, local client address and
 * split-tunnel routes, with value equality over all of them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    public class Server
    {
        public IPAddress Ip { get; set; }
        public VpnTechnology Technology { get; set; }
        public Option<GeoCoordinate> GeoCoordinate { get; set; }
        public string PublicKey { get; set; }
        public Option<IPAddress> ClientVpnLocalIp { get; set; }
        public string Hostname { get; set; }
        public IEnumerable<Route> SplitTunnelRoutesThroughVpn { get; set; }
        public SplitTunnelingType? SplitTunnelingType { get; set; }

        public override bool Equals(object obj)
        {
            // Options are compared with their own Equals here rather than read through IfNull. The
            // route sequence compares in order, so reordered routes make two servers unequal.
            return obj is Server server &&
                   Equals(Ip, server.Ip) &&
                   Technology == server.Technology &&
                   GeoCoordinate.Equals(server.GeoCoordinate) &&
                   PublicKey == server.PublicKey &&
                   ClientVpnLocalIp.Equals(server.ClientVpnLocalIp) &&
                   Hostname == server.Hostname &&
                   SplitTunnelRoutesThroughVpn.SequenceEqualsNullProof(server.SplitTunnelRoutesThroughVpn) &&
                   SplitTunnelingType == server.SplitTunnelingType;
        }

        public override int GetHashCode()
        {
            // Leaves out the coordinate, local address and routes; equal servers still share the
            // five hashed fields, so the hash stays consistent with Equals.
            return HashCode.Combine(Ip, Technology, PublicKey, Hostname, SplitTunnelingType);
        }
    }
}
