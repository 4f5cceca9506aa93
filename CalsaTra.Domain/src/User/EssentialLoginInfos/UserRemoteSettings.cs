/*
 * Keeps the user's remote settings loaded and current. It uses the ExpiringUserDataRefresh base
 * class, built from the timer, repository, log and clock, and supplies three pieces: the API
 * fetch, the change test and the event to publish. LoadFromApi and LoadFromRepository make the
 * base loading methods public, and the repository load always passes false.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.User.EssentialLoginInfos
{
    public class UserRemoteSettings : ExpiringUserDataRefresh<Api.Models.UserRemoteSettings>, IEssentialLoginInfo,
        IListen<UserLoggedOutEvent>
    {
        private readonly IUserRemoteSettingsApi _userRemoteSettingsApi;

        public UserRemoteSettings(IEvents events, ITimer timer, IUserSettingsAndCacheRepository userRepository,
            IUserRemoteSettingsApi userRemoteSettingsApi, ILog log, IDateTime dateTime)
            : base(events, timer, userRepository, log, dateTime)
        {
            _userRemoteSettingsApi = userRemoteSettingsApi;
        }

        public bool IsHighPriority => false;

        public Task LoadFromApi(CancellationToken cancelToken)
        {
            return base.LoadFromApi(cancelToken);
        }

        public Task<bool> LoadFromRepository()
        {
            return base.LoadFromRepository(false);
        }

        protected override Task<Expiring<Api.Models.UserRemoteSettings>> Get(CancellationToken cancellationToken)
        {
            // Passes the token straight to the API and gives its Expiring result back to the base
            // class unchanged.
            return _userRemoteSettingsApi.GetUserRemoteSettings(cancellationToken);
        }

        protected override bool HasChanged(Api.Models.UserRemoteSettings lastKnown, Api.Models.UserRemoteSettings newData)
        {
            // Uses object.Equals, so unless the model overrides Equals this is reference equality
            // and every new instance counts as changed.
            return !Equals(lastKnown, newData);
        }

        protected override object CreateDataChangedEvent(Api.Models.UserRemoteSettings data, bool isFetchedOnline)
        {
            // Passes the online flag through to the event; the event constructor throws if data is
            // null.
            return new UserRemoteSettingsChangedEvent(data, isFetchedOnline);
        }
    }
}
