/*
 * Detects that the process was suspended, for example by system sleep. A one-second timer compares
 * the wall-clock time between ticks and raises Resumed when the gap exceeds the threshold plus one
 * interval. With a threshold of 5 s the limit is 6 s. Normal ticks about 1 s apart pass, but after
 * a 30 s sleep the next tick sees a 30 s gap and fires. The timer starts in the constructor.
 */
using System;
using System.Timers;
using CalsaTra.Common.Domain.DateTime;
using Timer = System.Timers.Timer;

namespace CalsaTra.Service.Infra.Timers
{
    public class TimerBasedProccessSleepWatcher : Timer.IProcessSleepWatcher
    {
        private readonly IDateTime _dateTime;
        private readonly TimeSpan _thresholdToConsiderResumed;
        private readonly TimeSpan _timerInterval = TimeSpan.FromSeconds(1);

        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        private DateTime _lastTimerRunValue;

        public TimerBasedProccessSleepWatcher(TimeSpan thresholdToConsiderResumed, IDateTime dateTime)
        {
            _dateTime = dateTime;
            // One interval is added because the time between two normal ticks already includes it.
            _thresholdToConsiderResumed = thresholdToConsiderResumed + _timerInterval;
            _lastTimerRunValue = _dateTime.Now;
            _timer.AutoReset = true;
            _timer.Elapsed += OnTimerElapsed;
            _timer.Interval = _timerInterval.TotalMilliseconds;
            _timer.Start();
        }

        public event EventHandler Resumed;

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            TimeSpan elapsed = _dateTime.Now - _lastTimerRunValue;
            // The time is reset on every tick, so each long gap raises Resumed only once.
            _lastTimerRunValue = _dateTime.Now;
            if (elapsed > _thresholdToConsiderResumed)
            {
                Resumed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
