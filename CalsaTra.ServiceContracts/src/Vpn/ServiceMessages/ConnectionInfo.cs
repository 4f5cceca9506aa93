using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Vpn.ServiceMessages
{
    /// <summary>
    /// The gateway and protocol of the current VPN connection.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConnectionInfo
    {
        public string GatewayId { get; set; }
        public string DisplayName { get; set; }
        public VpnTechnology VpnProtocol { get; set; }
        public bool IsPreferredProtocol { get; set; }
    }
}
