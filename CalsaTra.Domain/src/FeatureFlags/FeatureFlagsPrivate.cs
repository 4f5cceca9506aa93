/*
 * Keeps the per-user private feature flags current through ExpiringUserDataRefresh. Fetching goes
 * to IFeatureFlagsApi.GetPrivate, and each change is turned into a FeatureFlagsChangedEvent. When
 * the user repository becomes ready, the stored copy is tried first. If that fails, the data is
 * expired.
 */
using System.Linq;
using CalsaTra.Common.Domain.DateTime;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.FeatureFlags
{
    public class FeatureFlagsPrivate :
        ExpiringUserDataRefresh<PrivateFeatureFlagsDto>,
        IListen<UserRepositoryReadyEvent>
    {
        private readonly IFeatureFlagsApi _featureFlagsApi;

        protected override bool TreatSourceChangeAsDataChange => true;

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            // When the repository load returns true, there is nothing more to do; otherwise the
            // data is expired.
            if (await LoadFromRepository(true))
            {
                return;
            }

            await Handle(new ExpireDataCmd<PrivateFeatureFlagsDto>());
        }

        public FeatureFlagsPrivate(IFeatureFlagsApi featureFlagsApi, IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository, ILog log, IDateTime dateTime) : base(events, timer, userRepository, log, dateTime)
        {
            _featureFlagsApi = featureFlagsApi;
        }

        protected override object CreateDataChangedEvent(PrivateFeatureFlagsDto data, bool isFetchedOnline)
        {
            return new FeatureFlagsChangedEvent(data.Flags, isFetchedOnline);
        }

        protected override async Task<Expiring<PrivateFeatureFlagsDto>> Get(CancellationToken cancellationToken)
        {
            return await _featureFlagsApi.GetPrivate(cancellationToken);
        }

        /// <summary>
        /// Both null gives false and exactly one null gives true. Otherwise it compares counts,
        /// then looks for old flags that are missing. Example: old [A,B] and new [A,C] have equal
        /// counts, but Except yields B, so the result is true.
        /// </summary>
        protected override bool HasChanged(PrivateFeatureFlagsDto lastKnown, PrivateFeatureFlagsDto newData)
        {
            if (lastKnown == null || newData == null)
            {
                return !Equals(lastKnown, newData);
            }

            return lastKnown.Flags.Count != newData.Flags.Count ||
                   lastKnown.Flags.Except(newData.Flags).Any();
        }

        public interface IFeatureFlagsApi
        {
            Task<Expiring<PrivateFeatureFlagsDto>> GetPrivate(CancellationToken cancellationToken = default);
        }
    }
}
