/*
 * One gateway: identifiers, a smart access flag and optional split tunnelling settings. Its
 * protocol list starts empty rather than null.
 */
using System.Collections.Generic;

namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    public class Gateway
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public bool IsSmartAccessEnabled { get; set; }
        public SplitTunnelingConfig SplitTunnelingConfig { get; set; }
        public List<GatewayProtocol> Protocols { get; set; } = new List<GatewayProtocol>();
    }
}
