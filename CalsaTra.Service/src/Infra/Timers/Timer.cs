/*
 * Runs one async callback once after a delay, on the main thread. It pairs a non-repeating
 * System.Timers.Timer with an expected wall-clock fire time read from IDateTime. Each schedule
 * replaces the pending one. RunNow and the sleep watcher's Resumed handler both compare the clock
 * with that expected time: overdue work runs at once, and an early tick re-arms for the remainder.
 * The callback, expected time and timer change only under one lock. The callback is cleared before
 * it runs, so it fires at most once per schedule.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using DalnoTro.Utils;
using CalsaTra.Domain.Timer;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.Service.Infra.Timers
{
    public class Timer : ITimer
    {
        /// <summary>
        /// Raises Resumed after the process is found to have been suspended.
        /// </summary>
        public interface IProcessSleepWatcher
        {
            event EventHandler Resumed;
        }

        private readonly IDateTime _dateTime;
        private readonly IProcessSleepWatcher _processSleepWatcher;
        private readonly ILog _log;
        private readonly IMainThread _mainThread;
        private readonly object _lockObj = new object();

        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        private Func<Task> _func;
        /// <summary>
        /// Set together with _func by ScheduleOnce. Null means nothing is pending.
        /// </summary>
        private DateTime? _estimatedFireTime;

        public Timer(IDateTime dateTime, IProcessSleepWatcher processSleepWatcher, ILog log, IMainThread mainThread)
        {
            _dateTime = dateTime;
            _processSleepWatcher = processSleepWatcher;
            _log = log;
            _mainThread = mainThread;

            // One Elapsed per Start; RunNow restarts the timer itself when the tick comes early.
            _timer.AutoReset = false;
            _timer.Elapsed += (_, _) => RunNow();

            _processSleepWatcher.Resumed += (_, _) => OnResumed();
        }

        public void ScheduleOnce(TimeSpan interval, Action action)
        {
            ScheduleOnce(interval, () => SyncTask.Run(() =>
            {
                action?.Invoke();
            }));
        }

        public void ScheduleOnce(TimeSpan interval, Func<Task> task)
        {
            // System.Timers.Timer rejects an interval of zero or less. TimeSpan.Zero therefore
            // becomes 1 ms.
            if (interval.TotalMilliseconds < 1)
            {
                interval = TimeSpan.FromMilliseconds(1);
            }

            lock (_lockObj)
            {
                // Stopping first makes the previous schedule be replaced instead of firing.
                _timer.Stop();
                // Capped at int.MaxValue ms, about 24.8 days. A 30-day interval ticks early, and
                // RunNow re-arms for the remaining ~5.1 days.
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

        private void OnResumed()
        {
            lock (_lockObj)
            {
                if (!_estimatedFireTime.HasValue || _func == null)
                {
                    return;
                }

                var now = _dateTime.Now;
                // Overdue, e.g. due at 10:00 and resumed at 10:05: run now instead of waiting out
                // the timer's remaining count.
                if (_estimatedFireTime.Value <= now)
                {
                    _timer.Stop();
                    _log.Info($"Expected run time was {_estimatedFireTime}, but running now because resumed from sleep.");
                    RunNow();
                }
                else // to compensate that the process was suspended for some time
                {
                    // The timer is running, so setting Interval restarts its countdown with just
                    // the remaining time.
                    _timer.Interval = Math.Min((_estimatedFireTime.Value - now).TotalMilliseconds, int.MaxValue);
                }
            }
        }

        private void RunNow()
        {
            // Captured under the lock but invoked outside it, so the callback never runs while the
            // lock is held.
            Func<Task> task;
            lock (_lockObj)
            {
                if (!_estimatedFireTime.HasValue || _func == null)
                {
                    return;
                }

                var now = _dateTime.Now;
                // An early tick, e.g. from the int.MaxValue cap, re-arms for the rest.
                if (now < _estimatedFireTime)
                {
                    _timer.Interval = Math.Min((_estimatedFireTime.Value - now).TotalMilliseconds, int.MaxValue);
                    _timer.Start();
                    return;
                }

                // Cleared before running so a concurrent Elapsed or Resumed returns early.
                _estimatedFireTime = null;
                task = _func;
                _func = null;
            }

            // Failures are logged and marked handled, never rethrown.
            _mainThread.InvokeAsync(task).ContinueWith(t => t.Exception?.Handle(ex =>
            {
                _log.Info("Got exception while running timer.", ex);
                return true;
            }));
        }
    }
}
