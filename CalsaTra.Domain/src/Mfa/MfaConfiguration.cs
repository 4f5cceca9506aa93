/*
 * Keeps the user's MFA configuration list current by plugging an API fetch, a change test and an
 * event factory into the ExpiringUserDataRefresh base class. When the user repository reports
 * ready, it first tries the stored copy. If that load fails, it passes an ExpireDataCmd to its own
 * inherited handler instead of leaving the data unset.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Mfa
{
    public class MfaConfiguration : ExpiringUserDataRefresh<List<MfaConfigurationItem>>,
        IListen<UserRepositoryReadyEvent>
    {
        private readonly IMfaConfigurationApi _mfaConfigurationApi;

        public MfaConfiguration(
            IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IMfaConfigurationApi mfaConfigurationApi,
            ILog log,
            IDateTime dateTime)
            : base(events, timer, userRepository, log, dateTime)
        {
            _mfaConfigurationApi = mfaConfigurationApi;
        }

        protected override bool TreatSourceChangeAsDataChange => true;

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            var isSuccessfullyLoadedFromRepo = await LoadFromRepository(e.IsLoginOnline);
            if (!isSuccessfullyLoadedFromRepo)
            {
                // Reached only when the repository load reports failure; a successful load skips
                // the expire command.
                await Handle(new ExpireDataCmd<List<MfaConfigurationItem>>());
            }
        }

        protected override Task<Expiring<List<MfaConfigurationItem>>> Get(CancellationToken cancellationToken)
        {
            return _mfaConfigurationApi.GetMfaConfiguration(cancellationToken);
        }

        /// <summary>
        /// Two nulls count as unchanged, while null against a list counts as a change; otherwise
        /// items are compared pairwise with their own Equals.
        /// </summary>
        protected override bool HasChanged(List<MfaConfigurationItem> lastKnown, List<MfaConfigurationItem> newData)
        {
            return !lastKnown.SequenceEqualsNullProof(newData);
        }

        protected override object CreateDataChangedEvent(List<MfaConfigurationItem> data, bool isFetchedOnline)
        {
            return new MfaConfigurationChangedEvent(data, isFetchedOnline);
        }
    }
}
