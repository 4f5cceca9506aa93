/*
 * Runs one task once, after a delay, on the UI thread. It uses a non-repeating System.Timers.Timer
 * plus an expected fire time read from IDateTime. When the timer fires, RunNow compares the clock
 * with that time and rearms for the rest if it fired early or the delay was capped. Only then does
 * it take and clear the task under the lock. Stop and each new schedule replace the state under
 * the same lock.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain2.Timer;

namespace CalsaTra.Timer
{
    /// <summary>
    /// One-shot timer whose task runs on the UI thread; scheduling again replaces the pending task.
    /// </summary>
    public class UiTimer : ITimer
    {
        private readonly IDateTime _dateTime;
        private readonly ILog _log;
        private readonly IMainThread _mainThread;
        private readonly object _lockObj = new object();

        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        private Func<Task> _func;
        private DateTime? _estimatedFireTime;

        public UiTimer(IDateTime dateTime, ILog log, IMainThread mainThread)
        {
            _dateTime = dateTime;
            _log = log;
            _mainThread = mainThread;

            // Not auto-reset: each start fires once, and RunNow restarts the timer only when time
            // remains.
            _timer.AutoReset = false;
            _timer.Elapsed += (_, _) => RunNow();
        }

        public void ScheduleOnce(TimeSpan interval, Func<Task> task)
        {
            // A System.Timers.Timer interval must be positive.
            if (interval.TotalMilliseconds < 1)
            {
                interval = TimeSpan.FromMilliseconds(1);
            }

            lock (_lockObj)
            {
                _timer.Stop();
                // Capped at int.MaxValue milliseconds; RunNow rearms until the full span is reached.
                _timer.Interval = Math.Min(interval.TotalMilliseconds, int.MaxValue);
                _estimatedFireTime = _dateTime.Now + interval;
                _func = task;
                _timer.Start();
            }
        }

        public void ScheduleWithBigDelay(Func<Task> task)
        {
            ScheduleOnce(TimeSpan.FromMinutes(60), task);
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                _timer.Stop();
                _estimatedFireTime = null;
                _func = null;
            }
        }

        private void RunNow()
        {
            Func<Task> task;
            lock (_lockObj)
            {
                // A tick raised after Stop, or after the task has already run, finds the state
                // cleared and does nothing.
                if (!_estimatedFireTime.HasValue || _func == null)
                {
                    return;
                }

                var now = _dateTime.Now;
                if (now < _estimatedFireTime)
                {
                    // For example, a 30-day delay first waits about 24.86 days (int.MaxValue
                    // milliseconds). This line then rearms the timer for the remaining 5.1 days or
                    // so.
                    _timer.Interval = Math.Min((_estimatedFireTime.Value - now).TotalMilliseconds, int.MaxValue);
                    _timer.Start();
                    return;
                }

                // Cleared under the lock, so each scheduled task runs at most once.
                _estimatedFireTime = null;
                task = _func;
                _func = null;
            }

            // The task is invoked outside the lock, so a schedule made from within the task does
            // not wait on this call. Faults are logged and marked handled.
            _mainThread.InvokeAsync(task)?.ContinueWith(t => t.Exception?.Handle(ex =>
            {
                _log.Info("Got exception while running timer.", ex);
                return true;
            }));
        }
    }
}
