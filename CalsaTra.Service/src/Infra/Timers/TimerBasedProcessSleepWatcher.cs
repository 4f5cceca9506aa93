/*
 * Detects process suspension by sampling the clock once a second from a repeating timer started in
 * the constructor. When the gap between consecutive ticks exceeds the configured threshold plus
 * that one-second period, the process is taken to have slept and Resumed is raised.
 */
using System;
using System.Timers;
using CalsaTra.Common.Domain.DateTime;

namespace CalsaTra.Service.Infra.Timers
{
    public class TimerBasedProcessSleepWatcher : Timer.IProcessSleepWatcher
    {
        private readonly IDateTime _dateTime;
        private readonly TimeSpan _timerInterval = TimeSpan.FromSeconds(1);
        private readonly System.Timers.Timer _timer = new();

        private readonly TimeSpan _thresholdToConsiderResumed;
        private DateTime _lastTimerRunValue;

        public TimerBasedProcessSleepWatcher(TimeSpan thresholdToConsiderResumed, IDateTime dateTime)
        {
            _dateTime = dateTime;
            // A normal gap is about one tick interval. With a 5 s threshold, Resumed fires only
            // for gaps over 6 s.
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
            var diff = _dateTime.Now - _lastTimerRunValue;
            // Reset on every tick, so one long gap raises Resumed only once.
            _lastTimerRunValue = _dateTime.Now;

            if (diff > _thresholdToConsiderResumed)
            {
                Resumed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
