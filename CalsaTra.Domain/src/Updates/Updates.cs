/*
 * Tracks the pending app update reported by the update adapter and turns it into NoUpdates,
 * optional-update or forced-update events, using one timer for reminders. OnUpdateReady converts
 * the relative force delay into an absolute time and moves the state change onto the main thread.
 * FireUpdateAvailableEventAndHandleScheduling then chooses which event to publish and when to fire
 * next. Organization auto-update settings are held back until the first login or logout event
 * marks communication with the service as started; after that they are applied at once and clear
 * any pending update. An UpdateStarted event from the adapter shuts the app down.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Shutdown;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Updates
{
    public class Updates : IUpdates,
        IListen<UserCentralizedSettingsChangedEvent>,
        IListen<UserLoggedInEvent>,
        IListen<UserLoggedOutEvent>
    {
        private readonly IUpdateAdapter _updateAdapter;
        private readonly IEvents _events;
        private readonly ITimer _timer;
        private readonly IMainThread _mainThread;
        private readonly IDateTime _dateTime;
        /// <summary>
        /// The window before the forced time in which reminders stop and the final, last-call event
        /// is published.
        /// </summary>
        private readonly TimeSpan _forcedUpdateLastCall;
        private readonly TimeSpan _optionalUpdateReminderInterval;
        /// <summary>
        /// Null means no pending update; a null willBeForcedAt means the update is optional. The
        /// time is absolute so each reminder can work out how much time remains.
        /// </summary>
        private (string title, DateTime? willBeForcedAt)? _updateInfo;
        /// <summary>
        /// The last applied org setting. It stays null until the first apply, so the first settings
        /// event always passes the unchanged check.
        /// </summary>
        private bool? _autoUpdatesEnabled;
        private bool? _forceAutoUpdates;
        /// <summary>
        /// Set by the first login or logout event and never cleared, so any later login or logout
        /// event returns at once.
        /// </summary>
        private bool _hasCommunicationWithServiceStarted;
        /// <summary>
        /// Holds only the latest settings seen before communication started; earlier ones are
        /// overwritten.
        /// </summary>
        private UserCentralizedSettingsChangedEvent _remoteSettingsBeforeCommunicationStarted;

        public Updates(IUpdateAdapter updateAdapter, IEvents events, IShutdown shutdown, ITimer timer, IMainThread mainThread, IDateTime dateTime, Options options)
        {
            _updateAdapter = updateAdapter;
            _events = events;
            _timer = timer;
            _mainThread = mainThread;
            _dateTime = dateTime;
            _forcedUpdateLastCall = options.ForcedUpdateLastCall;
            _optionalUpdateReminderInterval = options.OptionalUpdateReminderInterval;

            _updateAdapter.UpdateReady += OnUpdateReady;
            // Installing an update ends the app through IShutdown.
            _updateAdapter.UpdateStarted += (_, _) => shutdown.Shutdown("Update installation");
        }

        public void RepeatUpdateAvailableEvent()
        {
            // Sends the current state again, marked as started by the user, and restarts the
            // reminder schedule.
            FireUpdateAvailableEventAndHandleScheduling(true);
        }

        public Task StartUpdate()
        {
            return _updateAdapter.StartUpdate();
        }

        public async Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            if (_hasCommunicationWithServiceStarted)
                await ApplyOrgSettings(e);
            else
                _remoteSettingsBeforeCommunicationStarted = e;
        }

        public async Task Handle(UserLoggedInEvent e)
        {
            if (_hasCommunicationWithServiceStarted)
                return;

            _hasCommunicationWithServiceStarted = true;

            if (_remoteSettingsBeforeCommunicationStarted == null)
                return;

            // Applies the held-back settings once and then discards them.
            await ApplyOrgSettings(_remoteSettingsBeforeCommunicationStarted);
            _remoteSettingsBeforeCommunicationStarted = null;
        }

        public async Task Handle(UserLoggedOutEvent e)
        {
            if (_hasCommunicationWithServiceStarted)
                return;

            _hasCommunicationWithServiceStarted = true;
            // When logout comes before any login, callback registration with the adapter happens
            // here.
            await _updateAdapter.RegisterCallback();
        }

        private async Task ApplyOrgSettings(UserCentralizedSettingsChangedEvent e)
        {
            // Returns early when both flags match the last applied values, so repeated identical
            // settings neither clear a pending update nor reach the adapter again.
            if (_autoUpdatesEnabled == e.UserCentralizedSettings.AutoUpdates.Enabled
                && _forceAutoUpdates == e.UserCentralizedSettings.AutoUpdates.IsEnforced)
                return;

            _autoUpdatesEnabled = e.UserCentralizedSettings.AutoUpdates.Enabled;
            _forceAutoUpdates = e.UserCentralizedSettings.AutoUpdates.IsEnforced;

            // There may still be updates from previous org/user, so better cleanup first
            _updateInfo = null;
            // With _updateInfo cleared, this stops the timer and publishes NoUpdatesEvent.
            FireUpdateAvailableEventAndHandleScheduling(false);

            await _updateAdapter.ApplyOrgSettings(e.UserCentralizedSettings.AutoUpdates.Enabled, e.UserCentralizedSettings.AutoUpdates.IsEnforced);
        }

        private void FireUpdateAvailableEventAndHandleScheduling(bool isInitiatedByUser)
        {
            if (_updateInfo == null)
            {
                // With no pending update, any scheduled reminder is cancelled.
                _timer.Stop();
                _events.PublishAndForget(new NoUpdatesEvent());
                return;
            }

            var (title, willBeForcedAt) = _updateInfo.Value;

            if (willBeForcedAt == null)
            {
                // An optional update is reminded about again after the fixed interval; for
                // example, with a 4-hour interval the next reminder fires 4 hours after this one.
                _timer.ScheduleOnce(_optionalUpdateReminderInterval, OnUpdateReminderTimer);
                _events.PublishAndForget(new OptionalUpdateAvailableEvent(title, isInitiatedByUser));
                return;
            }

            // Example: forced at 18:00, now 12:00, last call 1 hour. Since 6h left is more than
            // 1h, the timer fires in 5h at 17:00. At that point 1h is no longer more than the last
            // call, so the final event is published.
            var leftUntilForced = willBeForcedAt.Value - _dateTime.Now;
            if (leftUntilForced > _forcedUpdateLastCall)
            {
                _timer.ScheduleOnce(leftUntilForced - _forcedUpdateLastCall, OnUpdateReminderTimer);
                _events.PublishAndForget(new ForcedUpdateAvailableEvent(title, isInitiatedByUser, leftUntilForced, false));
                return;
            }

            // Inside the last-call window no further reminders are scheduled. The remaining time
            // may be zero or negative if the deadline has already passed.
            _timer.Stop();
            _events.PublishAndForget(new ForcedUpdateAvailableEvent(title, isInitiatedByUser, leftUntilForced, true));
        }

        private Task OnUpdateReminderTimer()
        {
            // A timer-driven reminder runs the same decision, marked as not started by the user.
            return SyncTask.Run(() => FireUpdateAvailableEventAndHandleScheduling(false));
        }

        private void OnUpdateReady(object sender, UpdateInfo updateInfo)
        {
            var now = _dateTime.Now;
            // The relative delay is anchored to the moment the adapter reports; for example, a 2h
            // delay received at 10:00 gives 12:00.
            var willBeForcedAt = updateInfo.WillBeForcedIn.HasValue
                ? (DateTime?)(now + updateInfo.WillBeForcedIn.GetValueOrDefault())
                : null;

            //UpdateInfo may come on the different thread, because of RPC handling, so lets invoke on main thread
            _mainThread.ScheduleInEventQueue(() =>
            {
                    // Replaces any earlier pending update with the new one.
                    _updateInfo = (updateInfo.Title, willBeForcedAt);
                    FireUpdateAvailableEventAndHandleScheduling(false);
                }
            );
        }

        /// <summary>
        /// Timing settings supplied at construction; the Updates constructor copies both into its
        /// fields.
        /// </summary>
        public class Options
        {
            public Options(TimeSpan forcedUpdateLastCall, TimeSpan optionalUpdateReminderInterval)
            {
                ForcedUpdateLastCall = forcedUpdateLastCall;
                OptionalUpdateReminderInterval = optionalUpdateReminderInterval;
            }

            public TimeSpan ForcedUpdateLastCall { get; }
            public TimeSpan OptionalUpdateReminderInterval { get; }
        }

        /// <summary>
        /// Bridge to the platform updater. Updates subscribes to UpdateReady and UpdateStarted in
        /// its constructor and calls RegisterCallback, StartUpdate and ApplyOrgSettings on it.
        /// </summary>
        public interface IUpdateAdapter
        {
            Task RegisterCallback();
            Task StartUpdate();
            Task ApplyOrgSettings(bool isUpdateEnabled, bool isForcedAfterMaxTimeout);
            event EventHandler<UpdateInfo> UpdateReady;
            event EventHandler UpdateStarted;
        }
    }

}
