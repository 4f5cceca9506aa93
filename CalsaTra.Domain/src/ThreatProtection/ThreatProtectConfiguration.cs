/*
 * Fetches the threat-protection configuration through the API and supplies the hooks its base
 * class needs to fetch, compare and publish it. When the user repository is ready, it first tries
 * the stored copy and expires the data if that is not possible. A changed value is published as a
 * ThreatProtectConfigChangedEvent.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.ThreatProtection.Models;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.ThreatProtection
{
    /// <summary>
    /// Keeps the user's threat-protection configuration cached and refreshed, and publishes it
    /// when it changes.
    /// </summary>
    public class ThreatProtectConfiguration : ExpiringUserDataRefresh<ThreatProtectConfig>,
        IListen<UserRepositoryReadyEvent>
    {
        private readonly IThreatProtectConfigurationApi _threatProtectConfigurationApi;

        public ThreatProtectConfiguration(IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IThreatProtectConfigurationApi threatProtectConfigurationApi,
            ILog log,
            IDateTime dateTime) : base(events, timer, userRepository, log, dateTime)
        {
            _threatProtectConfigurationApi = threatProtectConfigurationApi;
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            // Without a usable cached copy the data is expired, so a fetch starts at once.
            if (!await LoadFromRepository(e.IsLoginOnline))
            {
                await Handle(new ExpireDataCmd<ThreatProtectConfig>());
            }
        }

        protected override Task<Expiring<ThreatProtectConfig>> Get(System.Threading.CancellationToken cancellationToken)
        {
            // The API result is returned as it is, wrapped in Expiring, together with its expiry.
            return _threatProtectConfigurationApi.GetConfiguration(cancellationToken);
        }

        protected override bool HasChanged(ThreatProtectConfig lastKnown, ThreatProtectConfig newData)
        {
            // Uses the value equality of ThreatProtectConfig, so a fetch with the same address and
            // flags reports no change.
            return !Equals(lastKnown, newData);
        }

        protected override object CreateDataChangedEvent(ThreatProtectConfig data, bool isFetchedOnline)
        {
            // isFetchedOnline is ignored; listeners get the same event for stored and fetched
            // data.
            return new ThreatProtectConfigChangedEvent(data);
        }
    }
}
