/*
 * Supplies the user's centralized settings as one of the essential login infos. The
 * ExpiringUserDataRefresh base handles fetching, storing and refresh scheduling, and this class
 * fills in only the API call, the change test and the change event. Before the normal repository
 * load it looks for data saved in the older UserRemoteSettings form. When such data is found, it
 * is cleared and an API refresh is forced instead of reading stored settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;

namespace CalsaTra.Domain.User.EssentialLoginInfos
{
    public class UserCentralizedSettings : ExpiringUserDataRefresh<Api.Models.UserCentralizedSettings>, IEssentialLoginInfo
    {
        private readonly IUserCentralizedSettingsApi _userCentralizedSettingsApi;
        private readonly IUserSettingsAndCacheRepository _userRepository;

        public UserCentralizedSettings(IEvents events,
            ITimer timer,
            IUserSettingsAndCacheRepository userRepository,
            IUserCentralizedSettingsApi userCentralizedSettingsApi,
            ILog log,
            IDateTime dateTime) : base(events, timer, userRepository, log, dateTime)
        {
            _userCentralizedSettingsApi = userCentralizedSettingsApi;
            _userRepository = userRepository;
        }

        public bool IsHighPriority => false;

        public Task LoadFromApi(CancellationToken cancelToken) => base.LoadFromApi(cancelToken);

        public async Task<bool> LoadFromRepository()
        {
            // Migrate old UserRemoteSettings
            var oldSettings = await _userRepository.Get<Expiring<UserRemoteSettings>>();
            // Old-format data takes precedence, so the normal repository load is skipped entirely
            // whenever it is present.
            if (oldSettings.HasValue)
            {
                Log.Info("Found old UserRemoteSettings. Initiating UserCentralizedSettings refresh.");

                // Delete old data, the new one will be loaded and saved from Api in a moment
                await _userRepository.Overwrite(Option<Expiring<UserRemoteSettings>>.None);

                // Schedule refresh for UserCentralizedSettings to skip repository refresh
                ScheduleRefreshAfterRepository(null, forceRefresh: true);

                // Reports success even though no settings were read, so a storage login is not
                // failed just because only the old format was stored.
                return true;
            }

            return await LoadFromRepository(false);
        }

        protected override Task<Expiring<Api.Models.UserCentralizedSettings>> Get(CancellationToken cancellationToken)
            => _userCentralizedSettingsApi.Get(cancellationToken);

        /// <summary>
        /// The static object.Equals also covers nulls: two nulls count as unchanged and a single
        /// null as changed. Otherwise the result follows the equality defined by the settings
        /// model.
        /// </summary>
        protected override bool HasChanged(Api.Models.UserCentralizedSettings lastKnown, Api.Models.UserCentralizedSettings newData)
            => !Equals(lastKnown, newData);
        /// <summary>
        /// The event constructor throws on null data, so a null settings value cannot be announced
        /// through this path.
        /// </summary>
        protected override object CreateDataChangedEvent(Api.Models.UserCentralizedSettings data, bool isFetchedOnline)
            => new Events.UserCentralizedSettingsChangedEvent(data, isFetchedOnline);
    }
}
