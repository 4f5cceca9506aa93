/*
 * Picks the DNS pair for each VPN connection and raises ChangedUrgently when an update should
 * reach an active tunnel. Threat-blocking servers and a hostname-to-DNS map are pushed in through
 * the two setters, and GetDnsForServer reads both at connect time. Both setters ignore input equal
 * to what they already hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CalsaTra.Domain.Api.Models;
using static CalsaTra.Domain.Gateways.CustomDnses;
using CalsaTra.Domain.ThreatBlock;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Chooses DNS per connection: threat-blocking servers win whenever set, otherwise the
    /// gateway's custom servers by hostname, otherwise the fixed public pair.
    /// </summary>
    public class DnsOrchestrator : IDnsOrchestrator, ThreatBlock.ThreatBlock.IThreatBlockActualizer, ICustomDnsesActualizer
    {
        private readonly ILog _log;
        
        private readonly DnsServers _usualDnsServers = new DnsServers
        {
            PrimaryDns = IPAddress.Parse("1.1.1.1"),
            SecondaryDns = IPAddress.Parse("1.0.0.1")
        };
        
        private Dictionary<string, DnsServers> _serverHostnameToCustomDnsMap = new Dictionary<string, DnsServers>();

        /// <summary>
        /// Empty means threat blocking is off, and both SetCustomDnsServers and GetDnsForServer
        /// test for it.
        /// </summary>
        private DnsServers _threatBlockDnsServers = DnsServers.Empty;
        
        public event EventHandler ChangedUrgently;

        public DnsOrchestrator(ILog log)
        {
            _log = log;
        }

        public void SetThreatBlockDnsServers(DnsServers dnsServers, bool shouldChangeUrgently)
        {
            _log.Info($"Got ThreatBlockDnsServers: {dnsServers} (shouldChangeUrgently = {shouldChangeUrgently})");
            
            // Receiving the same servers again raises no event, so repeated pushes never trigger a
            // reconnect.
            if (dnsServers.Equals(_threatBlockDnsServers))
            {
                return;
            }
            
            _threatBlockDnsServers = dnsServers;
            
            // Without the urgent flag, the new servers are stored silently and only apply from the
            // next GetDnsForServer call.
            if (shouldChangeUrgently)
            {
                ChangedUrgently?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetCustomDnsServers(Dictionary<string, DnsServers> dnsServers)
        {
            _log.Info($"Got {dnsServers.Count} CustomDnsServers");
            
            if (AreCustomDnsesEqual(dnsServers, _serverHostnameToCustomDnsMap))
            {
                return;
            }

            _serverHostnameToCustomDnsMap = dnsServers;
            
            // Custom servers only take effect while threat blocking is off, so only then is the
            // change signalled urgently.
            if (_threatBlockDnsServers.Equals(DnsServers.Empty))
            {
                ChangedUrgently?.Invoke(this, EventArgs.Empty);
            }
        }

        public DnsServers GetDnsForServer(ConnectionAttemptInfo connectionAttempt)
        {
            return _threatBlockDnsServers.Equals(DnsServers.Empty)
                ? _serverHostnameToCustomDnsMap.TryGetValue(connectionAttempt.Hostname, out var dnsServers)
                    ? dnsServers
                    : _usualDnsServers
                : _threatBlockDnsServers;
        }

        /// <summary>
        /// Except compares whole key-value pairs, so a changed value counts as a difference. Old
        /// {a:X} and new {a:Y} have equal counts, but Except yields (a,Y), so the maps differ.
        /// Because keys are unique, equal counts plus no leftover pairs means identical contents.
        /// </summary>
        private bool AreCustomDnsesEqual(
            Dictionary<string, DnsServers> newMap,
            Dictionary<string, DnsServers> oldMap)
            => oldMap.Count == newMap.Count && !newMap.Except(oldMap).Any();
    }
}
