/*
 * Supplies the list of services available to the user as a low-priority essential login info. The
 * ExpiringUserDataRefresh base handles storage and refresh timing, while this class provides the
 * API call, the list comparison and the change event.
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

namespace CalsaTra.Domain.User.EssentialLoginInfos
{
    public class UserServices : ExpiringUserDataRefresh<List<UserService>>, IEssentialLoginInfo
    {
        private readonly IUserServicesApi _userServicesApi;
        private readonly IDateTime _dateTime;

        public UserServices(
            IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IUserServicesApi userServicesApi,
            ILog log,
            IDateTime dateTime) : base(events, timer, userRepository, log, dateTime)
        {
            _userServicesApi = userServicesApi;
            _dateTime = dateTime;
        }

        public bool IsHighPriority => false;

        public Task LoadFromApi(CancellationToken cancelToken) => base.LoadFromApi(cancelToken);

        public Task<bool> LoadFromRepository() => LoadFromRepository(false);

        protected override Task<Expiring<List<UserService>>> Get(CancellationToken cancellationToken)
            => _userServicesApi.GetUserServices(cancellationToken);

        /// <summary>
        /// A change is reported only when SequenceEqualsNullProof finds the stored and fetched
        /// lists unequal; lastKnown is used as the receiver of that call.
        /// </summary>
        protected override bool HasChanged(List<UserService> lastKnown, List<UserService> newData)
            => !lastKnown.SequenceEqualsNullProof(newData);

        /// <summary>
        /// The isFetchedOnline flag is dropped here. The event receives the date-time source
        /// instead, which is why the constructor keeps its own reference to it.
        /// </summary>
        protected override object CreateDataChangedEvent(List<UserService> data, bool isFetchedOnline)
            => new UserServicesChangedEvent(data, _dateTime);
    }
}
