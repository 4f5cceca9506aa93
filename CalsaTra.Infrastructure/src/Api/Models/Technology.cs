/*
 * Pairs a VPN protocol with its server IPs. The StringValue attributes attach a string to each
 * protocol, and the deserializer maps each protocol to a VpnTechnology.
 */
using DalnoTro.Utils;
using System.Collections.Generic;

namespace CalsaTra.Infrastructure.Api.Models
{
    public class Technology
    {
        public VpnProtocol Identifier { get; set; }
        
        public IList<Ip> Ips { get; set; } = new List<Ip>();
    }

    public enum VpnProtocol
    {
        [StringValue("openvpn_tcp")]
        OpenvpnTcp,
        [StringValue("openvpn_udp")]
        OpenvpnUdp,
        [StringValue("valsalia")]
        Valsalia
    }
}
