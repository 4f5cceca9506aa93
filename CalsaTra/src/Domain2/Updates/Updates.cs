/*
 * Turns the service's update reports into app announcements. A ready report stores the title and
 * an absolute forced-install time, and every announcement then goes through one method that picks
 * the event to publish and rearms or stops the timer. Ready and nothing-found reports change the
 * stored state through the main thread's event queue, while timer ticks and
 * RepeatUpdateAvailableEvent call that method directly. A start report begins shutdown, and a
 * failed attempt is forwarded as UpdateFailedEvent. Checking and starting only pass the request to
 * the adapter; their outcome arrives later as these events.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain2.Shutdown;
using CalsaTra.Domain2.Timer;

namespace CalsaTra.Domain2.Updates
{
    /// <summary>
    /// Tracks the update the service has ready, publishes announcements and keeps exactly one
    /// reminder timer armed for the current state.
    /// </summary>
    public class Updates : IUpdates,
        IListen<UpdateReadyEvent>,
        IListen<UpdateReadyOnRequestEvent>,
        IListen<UpdateStartedEvent>,
        IListen<UpdateCheckFoundNothingEvent>,
        IListen<UpdateAttemptFailedEvent>
    {
        private readonly IUpdateAdapter _updateAdapter;
        private readonly IEvents _events;
        private readonly IShutdown _shutdown;
        private readonly ITimer _timer;
        private readonly IMainThread _mainThread;
        private readonly IDateTime _dateTime;
        /// <summary>
        /// How long before the forced install the final announcement is made; inside this window no
        /// further reminder is scheduled.
        /// </summary>
        private readonly TimeSpan _forcedUpdateLastCall;
        /// <summary>
        /// Repeat period for announcing an optional update.
        /// </summary>
        private readonly TimeSpan _optionalUpdateReminderInterval;
        /// <summary>
        /// Null when no update is known. willBeForcedAt is null for an optional update and an
        /// absolute time otherwise, so the remaining time shrinks from one reminder to the next.
        /// </summary>
        private (string title, DateTime? willBeForcedAt)? _updateInfo;

        public Updates(IUpdateAdapter updateAdapter, IEvents events, IShutdown shutdown, ITimer timer, IMainThread mainThread, IDateTime dateTime, Options options)
        {
            _updateAdapter = updateAdapter;
            _events = events;
            _shutdown = shutdown;
            _timer = timer;
            _mainThread = mainThread;
            _dateTime = dateTime;
            _forcedUpdateLastCall = options.ForcedUpdateLastCall;
            _optionalUpdateReminderInterval = options.OptionalUpdateReminderInterval;
        }

        /// <summary>
        /// Re-announces the current state as user-initiated, and rearms or stops the timer the same
        /// way any announcement does.
        /// </summary>
        public void RepeatUpdateAvailableEvent()
        {
            FireUpdateAvailableEventAndHandleScheduling(true);
        }

        public Task StartUpdate()
        {
            return _updateAdapter.StartUpdate();
        }

        public Task CheckForUpdate()
        {
            return _updateAdapter.CheckForUpdate();
        }

        public Task Handle(UpdateReadyEvent e)
        {
            return OnUpdateReady(e.UpdateInfo, false);
        }

        public Task Handle(UpdateReadyOnRequestEvent e)
        {
            return OnUpdateReady(e.UpdateInfo, true);
        }

        /// <summary>
        /// Installation replaces the running app, so shutdown starts as soon as the service reports
        /// the start.
        /// </summary>
        public Task Handle(UpdateStartedEvent e)
        {
            return SyncTask.Run(() => _shutdown.Shutdown("Update installation"));
        }

        /// <summary>
        /// Clears the stored update, so the announcement becomes NoUpdatesEvent and the timer
        /// stops.
        /// </summary>
        public Task Handle(UpdateCheckFoundNothingEvent e)
        {
            return SyncTask.Run(() => _mainThread.ScheduleInEventQueue(() =>
            {
                _updateInfo = null;
                FireUpdateAvailableEventAndHandleScheduling(false);
            }));
        }

        public Task Handle(UpdateAttemptFailedEvent e)
        {
            return SyncTask.Run(() => _events.PublishAndForget(new UpdateFailedEvent()));
        }

        private void FireUpdateAvailableEventAndHandleScheduling(bool isInitiatedByUser)
        {
            if (_updateInfo == null)
            {
                _timer.Stop();
                _events.PublishAndForget(new NoUpdatesEvent());
                return;
            }

            var (title, willBeForcedAt) = _updateInfo.Value;

            // Optional update: there is no deadline, so the next reminder comes after the fixed
            // interval.
            if (willBeForcedAt == null)
            {
                _timer.ScheduleOnce(_optionalUpdateReminderInterval, OnUpdateReminderTimer);
                _events.PublishAndForget(new OptionalUpdateAvailableEvent(title, isInitiatedByUser));
                return;
            }

            // Example: the install is forced in 3 h and the last call is 1 h, so leftUntilForced
            // is 3 h. The timer fires in 2 h, and that tick falls inside the last-call window.
            var leftUntilForced = willBeForcedAt.Value - _dateTime.Now;
            if (leftUntilForced > _forcedUpdateLastCall)
            {
                _timer.ScheduleOnce(leftUntilForced - _forcedUpdateLastCall, OnUpdateReminderTimer);
                _events.PublishAndForget(new ForcedUpdateAvailableEvent(title, isInitiatedByUser, leftUntilForced, false));
                return;
            }

            // Reached when the remaining time is at or under the last-call window, including a
            // deadline already passed (negative time). The timer stops and the announcement is
            // marked as the last call, so no further reminders follow.
            _timer.Stop();
            _events.PublishAndForget(new ForcedUpdateAvailableEvent(title, isInitiatedByUser, leftUntilForced, true));
        }

        /// <summary>
        /// Timer ticks never count as user-initiated.
        /// </summary>
        private Task OnUpdateReminderTimer()
        {
            return SyncTask.Run(() => FireUpdateAvailableEventAndHandleScheduling(false));
        }

        private Task OnUpdateReady(UpdateInfo updateInfo, bool isInitiatedByUser)
        {
            // Converts the relative delay to an absolute time once, when the report arrives, so
            // later reminders measure from that moment.
            var willBeForcedAt = updateInfo.WillBeForcedIn.HasValue
                ? (DateTime?)(_dateTime.Now + updateInfo.WillBeForcedIn.GetValueOrDefault())
                : null;

            // Service events arrive on the pipe's thread, so the state changes on the main thread.
            return SyncTask.Run(() => _mainThread.ScheduleInEventQueue(() =>
            {
                _updateInfo = (updateInfo.Title, willBeForcedAt);
                FireUpdateAvailableEventAndHandleScheduling(isInitiatedByUser);
            }));
        }

        /// <summary>
        /// Timings read once in the Updates constructor.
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
        /// Asks the service to check for or start an update; the outcome comes back as service
        /// events.
        /// </summary>
        public interface IUpdateAdapter
        {
            Task StartUpdate();
            Task CheckForUpdate();
        }
    }
}
