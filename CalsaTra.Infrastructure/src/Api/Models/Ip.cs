using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Api.Models
{
    /// <summary>
    /// One server address of a technology; Address and ValsaliaLocalIp stay as raw text and the
    /// parsed properties return an Option instead.
    /// </summary>
    public class Ip
    {
        public string Address { get; set; }
        public string Hostname { get; set; }
        public string ServerKey { get; set; }
        public string ValsaliaLocalIp { get; set; }
        public Location Location { get; set; } = new Location();
        public IEnumerable<Cidr> TechnologyTunnelCidrs { get; set; }

        public Option<IPAddress> AddressParsed => IpParser.Parse(Address);
        public Option<IPAddress> ValsaliaLocalIpParsed => IpParser.Parse(ValsaliaLocalIp);
    }
}
