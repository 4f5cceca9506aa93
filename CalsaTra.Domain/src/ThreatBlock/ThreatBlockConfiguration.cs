/*
 * Value object for DNS servers whose getter turns a null field into DnsServers.Empty. As a result,
 * Equals and GetHashCode treat an unset list the same as Empty.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.ThreatBlock
{
    public class ThreatBlockConfiguration
    {
        private DnsServers _dnsServers;
        public DnsServers DnsServers { get => _dnsServers ?? DnsServers.Empty;
            set => _dnsServers = value; }
        
        public override bool Equals(object obj)
        {
            return obj is ThreatBlockConfiguration other && 
                   Equals(DnsServers, other.DnsServers);
        }

        public override int GetHashCode()
        {
            return DnsServers.GetHashCode();
        }
    }
}
