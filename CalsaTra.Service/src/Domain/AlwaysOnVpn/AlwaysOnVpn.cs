/*
 * Blocks traffic outside the VPN through the firewall while always-on VPN is on and at least one
 * OS user is logged in, and runs a temporary-off cycle: a fixed off period, then a deny period
 * during which another temporary off is refused. The on and forced flags are loaded from the
 * repository in Init and written on TurnOn and TurnOff, while the time-based state comes from
 * comparing two deadlines with the current time in GetCurrentState. Most changes publish the state
 * from GetCurrentState as an event. App requests, timer callbacks and OS login events all take the
 * same lock.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Service.Domain.Firewall;
using CalsaTra.Service.Domain.OsUsers;
using CalsaTra.Service.Domain.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CalsaTra.Service.Domain.AlwaysOnVpn
{
    public class AlwaysOnVpn : IActOnShutDown, IInitAsync, CalsaTra.Domain.AlwaysOnVpn.AlwaysOnVpn.IAlwaysOnVpnAdapter,
        IAlwaysOnVpnTemporaryOff, IListen<UserRepositoryReadyEvent>, IListen<VpnStateChangedEvent>
    {
        public class Options
        {
            public Options(TimeSpan temporaryOffDuration, IEnumerable<TimeSpan> denyIntervals)
            {
                TemporaryOffDuration = temporaryOffDuration;
                // The sequence is copied into an array once, so TakeDenyInterval can index it.
                DenyIntervals = denyIntervals.ToArray();
            }

            public TimeSpan TemporaryOffDuration { get; }

            /// <summary>
            /// Deny intervals taken one after another each time a temporary off period ends;
            /// the last interval keeps being used once reached.
            /// A non-positive interval brings back the "allowed" state at once.
            /// Note: the intervals start over after connecting to VPN and after online authentication.
            /// </summary>
            public TimeSpan[] DenyIntervals { get; }
        }

        private readonly ILog _log;
        private readonly IFirewall _firewall;
        private readonly IRepositoryWithDefaultKey _repositoryWithDefaultKey;
        private readonly TimeSpan _temporaryOffDuration;
        private readonly TimeSpan[] _denyIntervals;
        private readonly ITimer _timer;
        private readonly IDateTime _dateTime;
        private readonly IEvents _events;

        /// <summary>
        /// Set from OS user login events; store if at least one OS user is logged in
        /// </summary>
        private bool _isAtLeastOneUserLoggedIn;

        /// <summary>
        /// Store if the app client request to block traffic
        /// </summary>
        private bool _isOn;

        /// <summary>
        /// Set from TurnOn() or TurnOff(); store in the DB
        /// </summary>
        private bool _isForced;

        /// <summary>
        /// If nearest timer requested, stores current timer index
        /// </summary>
        private int _denyIndex;

        /// <summary>
        /// Both deadlines use DateTime.MinValue for "not set"; a deadline in the past counts the
        /// same as an unset one.
        /// </summary>
        private DateTime _temporaryOffUntil;
        private DateTime _temporaryOffDenyUntil;
        /// <summary>
        /// Many locked methods call other locked methods, such as GetCurrentState; this works
        /// because the monitor behind lock is reentrant for the thread that already holds it.
        /// </summary>
        private readonly object _lockObj = new object();

        public bool InitMustBeAwaitedBeforeAppStart => true;

        public AlwaysOnVpn
        (
            ILog log,
            IFirewall firewall,
            IOsUsersLogin osUsersLogin,
            IRepositoryWithDefaultKey repositoryWithDefaultKey,
            Options options,
            ITimer timer,
            IDateTime dateTime,
            IEvents events
        )
        {
            _log = log;
            _firewall = firewall;
            _repositoryWithDefaultKey = repositoryWithDefaultKey;
            _temporaryOffDuration = options.TemporaryOffDuration;
            _denyIntervals = options.DenyIntervals;
            _timer = timer;
            _dateTime = dateTime;
            _events = events;

            // Until FirstUserLoggedIn fires, no user counts as logged in, so no block is applied
            // even when the feature is on.
            osUsersLogin.FirstUserLoggedIn += OnFirstUserLoggedIn;
            osUsersLogin.LastUserLoggedOut += OnLastUserLoggedOut;
        }

        /// <summary>
        /// Requested by Client App.
        /// It should be saved independent if TurnOff has priority or not.
        /// </summary>
        public void TurnOn(bool isForced)
        {
            lock (_lockObj)
            {
                // The fields are set before the state is read, so the blocking check and the
                // published event already see the new on value.
                SaveToDb(true, isForced);

                // Blocking happens only in the allowed and denied states; during a temporary off
                // period the block stays released.
                BlockNonVpnTrafficIfBlockingState();
                _events.PublishAndForget(GetCurrentState());
            }
        }

        /// <summary>
        /// Requested by Client App
        /// It should be saved independent if TurnOn has priority or not
        /// </summary>
        public void TurnOff(bool isForced)
        {
            lock (_lockObj)
            {
                SaveToDb(false, isForced);
                // Stop releases the block, clears both deadlines and resets the deny sequence to
                // its first interval.
                Stop();
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                SafeReleaseBlock();
                GoToInitialState();
                ResetTemporaryTurnOffDenyIntervals();
            }
        }

        public Task Start()
        {
            // A temporary off starts only from the allowed state; in any other state
            // TemporaryTurnOff returns without changes.
            return SyncTask.Run(() => TemporaryTurnOff());
        }

        public Task Act()
        {
            // Act calls Stop, so the firewall block is released.
            return SyncTask.Run(() => Stop());
        }

        public async Task Init()
        {
            // With nothing stored, a fresh AlwaysOnVpnDbData is used.
            AlwaysOnVpnDbData data = (await _repositoryWithDefaultKey.Get<AlwaysOnVpnDbData>())
                .IfNull(new AlwaysOnVpnDbData());

            _isOn = data.IsOn;
            _isForced = data.IsForced;
            _log.Info($"Loaded from DB: IsOn ({_isOn}), IsForced ({_isForced})");
            // A block is applied here only if a login event already arrived before Init ran.
            if (_isAtLeastOneUserLoggedIn && _isOn)
            {
                SafeBlockNonVpnTrafficUnlessLoggedOut();
                _log.Info(
                    $"Blocking non VPN traffic from Init because {nameof(AlwaysOnVpn)} is on and have at least one user logged in.");
            }

            _events.PublishAndForget(GetCurrentState());
        }

        /// <summary>
        /// Listening for successful vpn connections to reset deny intervals
        /// </summary>
        public Task Handle(VpnStateChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Deny intervals are reset only while the feature is on and the state is
                // Connected.
                if (e.State == VpnState.Connected && _isOn)
                {
                    ResetTemporaryTurnOffDenyIntervals();
                }
            });
        }

        /// <summary>
        /// Listening for repository task after successful authentication to reset deny intervals
        /// </summary>
        public Task Handle(UserRepositoryReadyEvent e)
        {
            return SyncTask.Run(() =>
            {
                if (e.IsLoginOnline)
                {
                    ResetTemporaryTurnOffDenyIntervals();
                }
            });
        }

        private AlwaysOnVpnStateEventBase GetCurrentState()
        {
            lock (_lockObj)
            {
                if (!_isOn)
                    return new AlwaysOnVpnCurrentlyIsOffEvent(_isForced);

                var currentTime = _dateTime.Now;
                // The temporary off deadline is checked before the deny deadline, so an active off
                // period wins; the deny deadline is not set until that period ends.
                if (_temporaryOffUntil > currentTime)
                    return new AlwaysOnVpnTemporaryTurnedOffEvent(_temporaryOffUntil - currentTime, _isForced);
                if (_temporaryOffDenyUntil > currentTime)
                    return new AlwaysOnVpnTemporaryTurnOffDeniedEvent(_temporaryOffDenyUntil - currentTime, _isForced);

                //Default: allowed.
                return new AlwaysOnVpnTemporaryTurnOffAllowedEvent(_isForced);
            }
        }

        private void TemporaryTurnOff()
        {
            lock (_lockObj)
            {
                // TemporaryTurnOff does nothing when the feature is off, already temporarily off,
                // or in a deny period.
                if (!(GetCurrentState() is AlwaysOnVpnTemporaryTurnOffAllowedEvent))
                    return;

                SafeReleaseBlock();

                // With a five minute duration at 10:00, the off period runs until 10:05, and the
                // timer then calls OnTemporaryOffEnded.
                _temporaryOffUntil = _dateTime.Now + _temporaryOffDuration;
                _events.PublishAndForget(GetCurrentState());
                _timer.ScheduleOnce(_temporaryOffDuration, OnTemporaryOffEnded);
            }
        }

        private void ResetTemporaryTurnOffDenyIntervals()
        {
            lock (_lockObj)
            {
                _denyIndex = 0;
                if (GetCurrentState() is AlwaysOnVpnTemporaryTurnOffDeniedEvent)
                {
                    // Leaving a deny period early makes a temporary off allowed again at once.
                    GoToInitialState();
                }
            }
        }

        private void SaveToDb(bool isOn, bool isForced)
        {
            _isOn = isOn;
            _isForced = isForced;
            _repositoryWithDefaultKey.Overwrite<AlwaysOnVpnDbData>(
                new AlwaysOnVpnDbData { IsOn = isOn, IsForced = isForced });
        }

        private void GoToInitialState()
        {
            lock (_lockObj)
            {
                // The timer is stopped before both deadlines are cleared.
                _timer.Stop();
                _temporaryOffDenyUntil = DateTime.MinValue;
                _temporaryOffUntil = DateTime.MinValue;
                _events.PublishAndForget(GetCurrentState());
            }
        }

        private void OnTemporaryOffEnded()
        {
            lock (_lockObj)
            {
                // If the feature was turned off during the off period, the block is not restored.
                if (!_isOn) return;

                SafeBlockNonVpnTrafficUnlessLoggedOut();
                _temporaryOffUntil = DateTime.MinValue;

                // With intervals of one and five minutes, the first off period is followed by one
                // minute of denial, and every later one by five.
                var duration = TakeDenyInterval();
                // A zero or negative interval skips the deny period and returns straight to the
                // allowed state.
                if (duration <= TimeSpan.Zero)
                {
                    GoToInitialState();
                    return;
                }

                _temporaryOffDenyUntil = _dateTime.Now + duration;
                _events.PublishAndForget(GetCurrentState());
                // When the deny period ends, GoToInitialState clears the deadlines and publishes
                // the allowed state.
                _timer.ScheduleOnce(duration, GoToInitialState);
            }
        }

        private TimeSpan TakeDenyInterval()
        {
            // The index moves forward only while it is short of the last element. With two
            // intervals: index 0 returns the first and becomes 1; index 1 then returns the second
            // every time and stays 1.
            return _denyIntervals[_denyIndex >= (_denyIntervals.Length - 1) ? _denyIndex : _denyIndex++];
        }

        private void OnFirstUserLoggedIn(object sender, EventArgs e)
        {
            lock (_lockObj)
            {
                _log.Info("Got FirstUserLoggedIn event");
                _isAtLeastOneUserLoggedIn = true;

                // Logging in applies the block again if the current state is a blocking one.
                BlockNonVpnTrafficIfBlockingState();
            }
        }

        private void BlockNonVpnTrafficIfBlockingState()
        {
            switch (GetCurrentState())
            {
                case AlwaysOnVpnTemporaryTurnOffDeniedEvent _:
                case AlwaysOnVpnTemporaryTurnOffAllowedEvent _:
                    SafeBlockNonVpnTrafficUnlessLoggedOut();
                    break;
            }
        }

        private void OnLastUserLoggedOut(object sender, EventArgs e)
        {
            lock (_lockObj)
            {
                _log.Info("Got LastUserLoggedOut event");
                _isAtLeastOneUserLoggedIn = false;
                // The block is released on the last logout only while the feature is on.
                if (_isOn)
                {
                    SafeReleaseBlock();
                }
            }
        }

        private void SafeBlockNonVpnTrafficUnlessLoggedOut()
        {
            // No OS user logged in means no block, whatever the state.
            if (_isAtLeastOneUserLoggedIn)
            {
                SafeFirewallOperation(fw => fw.BlockNonVpnTraffic(this));
            }
        }

        private void SafeReleaseBlock()
        {
            SafeFirewallOperation(fw => fw.ReleaseBlock(this));
        }

        /// <summary>
        /// Firewall exceptions are logged and not rethrown, so state changes and event publishing
        /// go on even if the firewall call fails. CallerMemberName fills in the Safe method that
        /// made the call, such as SafeReleaseBlock.
        /// </summary>
        private void SafeFirewallOperation(Action<IFirewall> action,
            [CallerMemberName] string callerName = null)
        {
            try
            {
                action(_firewall);
            }
            catch (Exception ex)
            {
                _log.Error($"Couldn't {callerName}, cause KillSwitch threw exception", ex);
            }
        }
    }
}
