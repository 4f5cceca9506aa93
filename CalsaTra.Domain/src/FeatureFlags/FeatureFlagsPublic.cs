/*
 * Keeps the app-wide public feature flags current through ExpiringAppContextDataRefresh, backed by
 * the app context repository, not the user one. Fetching goes to IFeatureFlagsApi.GetPublic, and
 * each change becomes a FeatureFlagsChangedEvent. On logout it reloads the stored copy, or expires
 * the data if that load returns false. Once a user repository is ready, it stops refreshing.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.FeatureFlags;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.FeatureFlags
{
    public class FeatureFlagsPublic :
        ExpiringAppContextDataRefresh<PublicFeatureFlagsDto>,
        IListen<UserLoggedOutEvent>,
        IListen<UserRepositoryReadyEvent>
    {
        private readonly IFeatureFlagsApi _featureFlagsApi;

        public FeatureFlagsPublic(IFeatureFlagsApi featureFlagsApi, IEvents events, ITimer timer, IAppContextRepository appContextRepository, ILog log, IDateTime dateTime) : base(appContextRepository, events, timer, log, dateTime)
        {
            _featureFlagsApi = featureFlagsApi;
        }

        public async Task Handle(UserLoggedOutEvent e)
        {
            if (await LoadFromRepository(true))
            {
                return;
            }

            await Handle(new ExpireDataCmd<PublicFeatureFlagsDto>());
        }

        /// <summary>
        /// Wraps the synchronous StopRefreshing call in a Task so it fits the async IListen handler
        /// signature.
        /// </summary>
        public Task Handle(UserRepositoryReadyEvent e)
        {
            return SyncTask.Run(() =>
            {
                StopRefreshing();
            });
        }

        protected override object CreateDataChangedEvent(PublicFeatureFlagsDto data, bool isFetchedOnline)
        {
            return new FeatureFlagsChangedEvent(data.Flags, isFetchedOnline);
        }

        protected override async Task<Expiring<PublicFeatureFlagsDto>> Get(CancellationToken cancellationToken)
        {
            return await _featureFlagsApi.GetPublic(cancellationToken);
        }

        /// <summary>
        /// Both null gives false and one null gives true. Otherwise it reports a change when the
        /// counts differ or some old flag is missing from the new list. Example: [A] against [A,B]
        /// differs by count.
        /// </summary>
        protected override bool HasChanged(PublicFeatureFlagsDto lastKnown, PublicFeatureFlagsDto newData)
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
            Task<Expiring<PublicFeatureFlagsDto>> GetPublic(CancellationToken cancellationToken = default);
        }
    }
}
