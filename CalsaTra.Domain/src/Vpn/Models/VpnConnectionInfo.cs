/*
 * Holds an immutable triple of local address, server address and protocol, and gives it value
 * semantics: Equals, the == and != operators and GetHashCode all compare the same three fields, so
 * separately built instances with matching values are interchangeable in comparisons and hashed
 * collections.
 */
using System;
using System.Net;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn.Models
{
    public class VpnConnectionInfo
    {
        public VpnConnectionInfo(IPAddress localIp, IPAddress serverIp, VpnTechnology vpnProtocol)
        {
            // Rejecting null here lets Equals and GetHashCode call methods on both addresses
            // without null checks.
            LocalIp = localIp ?? throw new ArgumentNullException(nameof(localIp));
            ServerIp = serverIp ?? throw new ArgumentNullException(nameof(serverIp));
            VpnProtocol = vpnProtocol;
        }

        public IPAddress LocalIp { get; }
        public IPAddress ServerIp { get; }
        public VpnTechnology VpnProtocol { get; }

        /// <summary>
        /// Null-safe: two nulls are equal, null against non-null is not.
        /// </summary>
        public static bool operator ==(VpnConnectionInfo vpnInfo1, VpnConnectionInfo vpnInfo2)
        {
            if (vpnInfo1 is null)
            {
                return vpnInfo2 is null;
            }

            // A null vpnInfo2 fails the type pattern in Equals, so this yields false.
            return vpnInfo1.Equals(vpnInfo2);
        }

        public static bool operator !=(VpnConnectionInfo vpnInfo1, VpnConnectionInfo vpnInfo2)
        {
            return !(vpnInfo1 == vpnInfo2);
        }

        public override bool Equals(object other)
        {
            // IPAddress.Equals compares address values, so two IPAddress objects parsed from the
            // same text match.
            return other is VpnConnectionInfo vpnInfo
                && LocalIp.Equals(vpnInfo.LocalIp)
                && ServerIp.Equals(vpnInfo.ServerIp)
                && VpnProtocol == vpnInfo.VpnProtocol;
        }

        /// <summary>
        /// XOR of the same three fields used by Equals keeps equal objects at equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return LocalIp.GetHashCode() ^ ServerIp.GetHashCode() ^ VpnProtocol.GetHashCode();
        }
    }
}
