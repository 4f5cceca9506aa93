using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    /// <summary>
    /// Ip and ValsaliaLocalIp stay as raw text; the parsed properties return an Option instead.
    /// </summary>
    public class GatewayServer
    {
        public string Identifier { get; set; }
        public string Ip { get; set; }
        public int Version { get; set; }
        public Location Location { get; set; }
        public string Hostname { get; set; }
        public string LocalSubnetV4 { get; set; }
        public int Load { get; set; }
        public string ServerKey { get; set; }
        public string ValsaliaLocalIp { get; set; }

        /// <summary>
        /// Parsed again on every read and not cached.
        /// </summary>
        public Option<IPAddress> AddressParsed => DalnoTro.Utils.IpParser.Parse(Ip);
        public Option<IPAddress> ValsaliaLocalIpParsed => DalnoTro.Utils.IpParser.Parse(ValsaliaLocalIp);
    }
}
