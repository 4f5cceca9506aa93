/*
 * Detects a resume from sleep by comparing clock readings taken on each tick of a one-second
 * repeating timer, which starts in the constructor. A gap between ticks longer than the threshold
 * means the timer was paused, so Resumed is raised.
 */
namespace CalsaTra.Service.Os
{
    using System;
    using CalsaTra.Common.Domain.DateTime;

    public class PowerManagement : IPowerManagement
    {
        private readonly IDateTime _dateTime;

        private readonly TimeSpan _thresholdToConsiderResumed;

        private readonly TimeSpan _timerInterval = TimeSpan.FromSeconds(1);

        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        private DateTime _lastTimerRunValue;

        public PowerManagement(TimeSpan thresholdToConsiderResumed, IDateTime dateTime)
        {
            _dateTime = dateTime;
            // One interval is added because a normal tick already sees about a second pass. For
            // example, a 5 s threshold becomes 6 s, so a 6.5 s gap raises Resumed.
            _thresholdToConsiderResumed = thresholdToConsiderResumed + _timerInterval;

            _lastTimerRunValue = _dateTime.Now;

            _timer.AutoReset = true;
            _timer.Elapsed += OnTimerElapsed;
            _timer.Interval = _timerInterval.TotalMilliseconds;
            _timer.Start();
        }

        public event EventHandler Resumed;

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var timePassed = _dateTime.Now - _lastTimerRunValue;

            _lastTimerRunValue = _dateTime.Now;

            if (timePassed > _thresholdToConsiderResumed)
            {
                Resumed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
