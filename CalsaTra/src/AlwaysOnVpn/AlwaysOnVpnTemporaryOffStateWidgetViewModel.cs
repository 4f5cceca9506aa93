/*
 * Tracks the always-on VPN temporary-off status for a widget, driven by AlwaysOnVpnStateEventBase
 * events from the event bus. Each event sets the enabled and forced flags and maps its concrete
 * type to a State. When the event carries a time left, the handler stores an end time and
 * schedules OnTimerTick at a one-second interval, which republishes RemainingTime until it reaches
 * zero. TemporaryTurnOff only forwards to the domain service; the resulting state change arrives
 * later as another event.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.AlwaysOnVpn;
using CalsaTra.Domain2.AlwaysOnVpn.Events;
using CalsaTra.Domain2.Timer;
using CalsaTra.General.Screens;

namespace CalsaTra.AlwaysOnVpn
{
    public interface IAlwaysOnVpnTemporaryOffStateWidgetViewModel
    {
        AlwaysOnVpnTemporaryOffState State { get; }

        bool IsAlwaysOnVpnEnabled { get; }

        bool IsAlwaysOnVpnForced { get; }

        TimeSpan RemainingTime { get; }

        Task TemporaryTurnOff();
    }

    public enum AlwaysOnVpnTemporaryOffState
    {
        Allowed,
        Started,
        Denied,
    }

    public class AlwaysOnVpnTemporaryOffStateWidgetViewModel
        : B2BScreen,
          IAlwaysOnVpnTemporaryOffStateWidgetViewModel,
          IListen<AlwaysOnVpnStateEventBase>
    {
        private readonly IPeriodicTimer _timer;
        private readonly IDateTime _dateTime;
        private readonly IAlwaysOnVpnTemporaryOff _alwaysOnVpnTemporaryOff;

        /// <summary>
        /// Absolute end time computed from the event's TimeLeft; RemainingTime is derived from it
        /// on each read.
        /// </summary>
        private DateTime _stateEndsAt;
        private AlwaysOnVpnTemporaryOffState _state;
        private bool _isAlwaysOnVpnEnabled;
        private bool _isAlwaysOnVpnForced;

        public AlwaysOnVpnTemporaryOffStateWidgetViewModel(
            IPeriodicTimer timer,
            IDateTime dateTime,
            IAlwaysOnVpnTemporaryOff alwaysOnVpnTemporaryOff,
            IEvents events,
            ILog log,
            IAnalytics analytics)
            : base(events, log, analytics)
        {
            _timer = timer;
            _dateTime = dateTime;
            _alwaysOnVpnTemporaryOff = alwaysOnVpnTemporaryOff;
        }

        public AlwaysOnVpnTemporaryOffState State
        {
            get => _state;
            private set => Set(ref _state, value);
        }

        public bool IsAlwaysOnVpnEnabled
        {
            get => _isAlwaysOnVpnEnabled;
            private set => Set(ref _isAlwaysOnVpnEnabled, value);
        }

        public bool IsAlwaysOnVpnForced
        {
            get => _isAlwaysOnVpnForced;
            private set => Set(ref _isAlwaysOnVpnForced, value);
        }

        /// <summary>
        /// Computed from the clock on each read and clamped at zero. For example, an end of
        /// 10:00:30 read at 10:00:12 gives 18 s, and any read after the end gives zero. The getter
        /// raises no change notification, so the timer tick has to raise it.
        /// </summary>
        public TimeSpan RemainingTime =>
            _stateEndsAt <= _dateTime.Now
                ? TimeSpan.Zero
                : _stateEndsAt - _dateTime.Now;

        public Task TemporaryTurnOff()
        {
            return _alwaysOnVpnTemporaryOff.Start();
        }

        public Task Handle(AlwaysOnVpnStateEventBase e) => SyncTask.Run(() =>
        {
            IsAlwaysOnVpnEnabled = e.IsOn;
            IsAlwaysOnVpnForced = e.IsForced;

            if (e.TimeLeft != null)
            {
                // Stored as an absolute time, so later reads stay correct without counting ticks.
                _stateEndsAt = _dateTime.Now + e.TimeLeft.Value;
                _timer.Schedule(TimeSpan.FromSeconds(1), OnTimerTick);
            }
            else
            {
                // This state has no countdown, so ticking stops. RemainingTime then still uses the
                // last stored end time.
                _timer.Stop();
            }

            // Event subtypes that match none of the cases fall back to Denied.
            State = e switch
            {
                AlwaysOnVpnTemporaryTurnedOffEvent => AlwaysOnVpnTemporaryOffState.Started,
                AlwaysOnVpnTemporaryTurnOffDeniedEvent => AlwaysOnVpnTemporaryOffState.Denied,
                AlwaysOnVpnTemporaryTurnOffAllowedEvent => AlwaysOnVpnTemporaryOffState.Allowed,
                _ => AlwaysOnVpnTemporaryOffState.Denied,
            };
        });

        /// <summary>
        /// On each tick, raises the change notification for RemainingTime, then stops the timer
        /// once the time has reached zero. This ends the countdown without needing another event.
        /// </summary>
        private Task OnTimerTick() => SyncTask.Run(() =>
        {
            NotifyOfPropertyChange(nameof(RemainingTime));

            if (RemainingTime <= TimeSpan.Zero)
                _timer.Stop();
        });
    }
}
