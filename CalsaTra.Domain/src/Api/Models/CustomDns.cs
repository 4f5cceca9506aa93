/*
 * Pairs a server host name with a DnsServers value, both settable.
 */
namespace CalsaTra.Domain.Api.Models
{
    public class CustomDns
    {
        public string ServerHostname { get; set; }
        public DnsServers DnsServers { get; set; }
    }
}
