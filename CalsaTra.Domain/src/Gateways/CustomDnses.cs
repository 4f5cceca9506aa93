/*
 * Keeps the actualizer's hostname-to-DNS-servers map in step with custom DNS data. When the user
 * repository is ready, it replays the cached list. StartRefresh fetches a fresh list from the
 * gateways API, caches it and pushes it on. Both paths turn the list into a dictionary first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Gateways
{
    public class CustomDnses : ICustomDnses, IListen<UserRepositoryReadyEvent>
    {
        private readonly IGatewaysApi _gatewaysApi;
        private readonly IUserSettingsAndCacheRepository _userSettingsAndCacheRepository;
        private readonly ICustomDnsesActualizer _customDnsesActualizer;

        public CustomDnses(IGatewaysApi gatewaysApi, IUserSettingsAndCacheRepository userSettingsAndCacheRepository, ICustomDnsesActualizer customDnsesActualizer)
        {
            _gatewaysApi = gatewaysApi;
            _userSettingsAndCacheRepository = userSettingsAndCacheRepository;
            _customDnsesActualizer = customDnsesActualizer;
        }

        public async Task Handle(UserRepositoryReadyEvent a)
        {
            var cachedDnses = await _userSettingsAndCacheRepository.Get<List<CustomDns>>();
            if (cachedDnses.HasValue)
            {
                _customDnsesActualizer.SetCustomDnsServers(DistinctToDictionary(cachedDnses.Value));
            }
        }

        /// <summary>
        /// Cancellation and domain errors are swallowed, so the actualizer keeps whatever it last
        /// received. The cache is written before the actualizer is updated, so if that write
        /// throws, the push is skipped too.
        /// </summary>
        public async Task StartRefresh()
        {
            try
            {
                var dnses = await _gatewaysApi.GetCustomDns();

                await _userSettingsAndCacheRepository.Overwrite(dnses.ToOption());
                _customDnsesActualizer.SetCustomDnsServers(DistinctToDictionary(dnses));
            }
            catch (OperationCanceledException) { }
            catch (DomainException) { }
        }

        /// <summary>
        /// Later entries overwrite earlier ones with the same hostname, so [("a", S1), ("a", S2)]
        /// yields {"a": S2}. An empty list yields an empty map.
        /// </summary>
        private Dictionary<string, DnsServers> DistinctToDictionary(List<CustomDns> dnses)
        {
            var customDnsServerHostnameToDnsesMap = new Dictionary<string, DnsServers>();

            foreach (var dns in dnses)
            {
                customDnsServerHostnameToDnsesMap[dns.ServerHostname] = dns.DnsServers;
            }

            return customDnsServerHostnameToDnsesMap;
        }

        /// <summary>
        /// Receives the whole map on each update.
        /// </summary>
        public interface ICustomDnsesActualizer
        {
            void SetCustomDnsServers(Dictionary<string, DnsServers> dnsServers);
        }
    }
}
