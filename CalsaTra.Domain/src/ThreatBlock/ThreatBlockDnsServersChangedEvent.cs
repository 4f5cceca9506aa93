/*
 * Event carrying a non-null DNS server list and whether it was fetched online; a null list makes
 * the constructor throw ArgumentNullException.
 */
using System;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.ThreatBlock
{
    public class ThreatBlockDnsServersChangedEvent
    {
        public ThreatBlockDnsServersChangedEvent(DnsServers dnsServers, bool isFetchedOnline)
        {
            DnsServers = dnsServers ?? throw new ArgumentNullException(nameof(dnsServers));
            IsFetchedOnline = isFetchedOnline;
        }

        public DnsServers DnsServers { get; }

        public bool IsFetchedOnline { get; }
    }
}
