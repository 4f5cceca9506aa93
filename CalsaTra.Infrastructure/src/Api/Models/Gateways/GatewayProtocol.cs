/*
 * A VPN protocol identifier with the servers that offer it; the server list starts empty.
 */
using System.Collections.Generic;

namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    public class GatewayProtocol
    {
        public VpnProtocol Identifier { get; set; }
        public List<GatewayServer> Servers { get; set; } = new List<GatewayServer>();
    }
}
