/*
 * Immutable description of a connection attempt: the gateway id and display name, the VPN protocol
 * used, and whether that protocol is the preferred one.
 */
namespace CalsaTra.Domain2.Vpn.Models
{
    /// <summary>
    /// The gateway and protocol of the current connection attempt.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        /// Values are stored without checks, and null strings are kept as given.
        /// </summary>
        public ConnectionInfo(string gatewayId, string displayName, VpnTechnology vpnProtocol, bool isPreferredProtocol)
        {
            GatewayId = gatewayId;
            DisplayName = displayName;
            VpnProtocol = vpnProtocol;
            IsPreferredProtocol = isPreferredProtocol;
        }

        public string GatewayId { get; }
        public string DisplayName { get; }
        public VpnTechnology VpnProtocol { get; }
        public bool IsPreferredProtocol { get; }
    }
}
