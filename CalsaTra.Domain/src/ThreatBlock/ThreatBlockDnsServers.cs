/*
 * Keeps the user's threat-block DNS configuration current through the ExpiringUserDataRefresh
 * base, which this class supplies with a fetch, a change test and an event. Once the user
 * repository is ready, the cached copy is loaded first; if that fails, the data is expired so the
 * base fetches it again through the threat-block API.
 */
using static System.Threading.Tasks.Task;

using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.ThreatBlock
{
    public class ThreatBlockDnsServers : ExpiringUserDataRefresh<ThreatBlockConfiguration>,
                                 IListen<UserRepositoryReadyEvent>
    {
        private readonly IThreatBlockApi _threatBlockApi;

        public ThreatBlockDnsServers(IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IThreatBlockApi threatBlockApi,
            ILog log, 
            IDateTime dateTime) : base(events, timer, userRepository, log, dateTime)
        {
            _threatBlockApi = threatBlockApi;
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            // The login's online state is passed to the base loader, which reports whether a
            // usable cached value was found.
            var isSuccessfullyLoadedFromRepo = await LoadFromRepository(e.IsLoginOnline);
            // If nothing usable was cached, the data is expired so that a fresh fetch is
            // triggered.
            if (!isSuccessfullyLoadedFromRepo){
                await Handle(new ExpireDataCmd<ThreatBlockConfiguration>());
            }
        }

        /// <summary>
        /// The API result is returned unchanged; the base uses it to refresh the data.
        /// </summary>
        protected override async Task<Api.Models.Expiring<ThreatBlockConfiguration>> Get(CancellationToken cancellationToken)
        {
            return await _threatBlockApi.GetThreatBlockDns(cancellationToken);
        }

        protected override bool HasChanged(ThreatBlockConfiguration lastKnown, ThreatBlockConfiguration newData)
        {
            // Uses ThreatBlockConfiguration.Equals, which compares only the DNS servers.
            return !Equals(lastKnown, newData);
        }

        protected override object CreateDataChangedEvent(ThreatBlockConfiguration configuration, bool isFetchedOnline)
        {
            // Listeners receive only the DNS server list, plus whether it came from an online
            // fetch rather than the cache.
            return new ThreatBlockDnsServersChangedEvent(configuration.DnsServers, isFetchedOnline);
        }
    }
}
