/*
 * Carries the complete map from server hostname to its custom DNS servers. The constructor rejects
 * a null map with ArgumentNullException but accepts an empty one.
 */
using System;
using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Gateways
{
    public class CustomDnsesChangedEvent
    {
        public CustomDnsesChangedEvent(Dictionary<string, DnsServers> serverHostnameToCustomDnsMap)
        {
            ServerHostnameToCustomDnsMap =
                serverHostnameToCustomDnsMap ?? throw new ArgumentNullException(nameof(serverHostnameToCustomDnsMap));
        }

        public Dictionary<string, DnsServers> ServerHostnameToCustomDnsMap { get; }
    }
}
