/*
 * Tracks whether this app version is still supported and reacts to changes. Start records the
 * running version, derives a starting level from the cached entry, schedules the API refresh and
 * publishes that level. Later API results pass through the base refresh loop and publish the same
 * event, which this class also handles. Entering Critical logs the user out; leaving it tries a
 * login from storage.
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
using CalsaTra.Domain.Boot;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User;

namespace CalsaTra.Domain.AppVersioning
{
    public class AppVersioning : ExpiringAppContextDataRefresh<SupportabilityLevelInfo>, IStart, IListen<AppSupportabilityInfoChangedEvent>
    {
        private readonly IAppVersioningApi _appVersioningApi;
        private readonly Version _appVersion;
        private readonly IUser _user;
        private readonly IAppContextRepository _appContextRepository;
        /// <summary>
        /// Null until the first event arrives, so the first event always triggers either a logout
        /// or a login attempt.
        /// </summary>
        private bool? _isLastLevelCritical;

        public AppVersioning(IAppContextRepository appContextRepository, IEvents events, ITimer timer, ILog log, IDateTime dateTime, IAppVersioningApi appVersioningApi, Version appVersion, IUser user)
            : base(appContextRepository, events, timer, log, dateTime)
        {
            _appVersioningApi = appVersioningApi;
            _appVersion = appVersion ?? throw new ArgumentNullException("appVersion can't be null.");
            _user = user;
            _appContextRepository = appContextRepository;
        }

        public async Task Start()
        {
            // Holds the version string saved at the previous start, or the value from a fresh
            // AppStartContext when none was saved. It is overwritten at once with the current
            // version.
            var lastAppStartSavedVersion = (await _appContextRepository.Get<AppStartContext>()).IfNull(new AppStartContext()).AppVersionString;
            await _appContextRepository.Overwrite(new AppStartContext
            {
                AppVersionString = _appVersion.ToString()
            }.ToOption());
            var hasAppVersionChanged = lastAppStartSavedVersion != _appVersion.ToString();

            var cached = await GetFromRepository();
            // If the version is unchanged, the cached level is used. If it changed, the cached
            // level is kept only while the app is below MinSupportedVersion. For example, a cached
            // Critical with minimum 2.0 becomes Supported after upgrading to 2.1. With no cache,
            // the level is Supported.
            var supportabilityLevel = cached.HasValue 
                ? hasAppVersionChanged 
                    ? cached.Value.Data.MinSupportedVersion.HasValue && _appVersion < cached.Value.Data.MinSupportedVersion.Value 
                        ? cached.Value.Data.Level 
                        : SupportabilityLevel.Supported 
                    : cached.Value.Data.Level
                : SupportabilityLevel.Supported;

            // A missing cache or a version change forces a refresh in 300 ms; otherwise
            // LocalExpiresAt decides. _lastData stays null here, so the first API result counts as
            // changed.
            ScheduleRefreshAfterRepository(((Expiring<SupportabilityLevelInfo>)cached)?.LocalExpiresAt, !cached.HasValue || hasAppVersionChanged);

            Events.PublishAndForget(new AppSupportabilityInfoChangedEvent(supportabilityLevel));
        }

        public async Task Handle(AppSupportabilityInfoChangedEvent e)
        {
            var oldIsLastLevelCritical = _isLastLevelCritical;
            _isLastLevelCritical = e.Level == SupportabilityLevel.Critical;

            // Only transitions into or out of Critical act, so two Supported events in a row act
            // just once.
            if (oldIsLastLevelCritical == _isLastLevelCritical)
            {
                return;
            }

            if (_isLastLevelCritical.Value)
            {
                // The app itself signs out here; the server did not initiate it.
                await _user.Logout(isRemoteInitiated: false);
            }
            else
            {
                await _user.TryLoginFromStorage();
            }
        }

        protected override async Task<Expiring<SupportabilityLevelInfo>> Get(CancellationToken cancellationToken)
        {
            return await _appVersioningApi.GetStatus(cancellationToken);
        }

        protected override bool HasChanged(SupportabilityLevelInfo lastKnown, SupportabilityLevelInfo newData)
        {
            return !Equals(lastKnown, newData);
        }

        protected override object CreateDataChangedEvent(SupportabilityLevelInfo data, bool isFetchedOnline)
        {
            return new AppSupportabilityInfoChangedEvent(data.Level);
        }

        /// <summary>
        /// Saved in the app context repository so the version can be compared across starts.
        /// </summary>
        public class AppStartContext
        {
            public string AppVersionString { get; set; }
        }
    }
}
