/*
 * Runs an async callback repeatedly on the main thread, driven by a System.Threading.Timer.
 * Schedule sets the callback and interval, and Stop halts ticks and clears the callback. The lock
 * makes the callback, interval and timer settings change together. Each tick is marshalled to the
 * main thread, and any failure is logged rather than rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Timer;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.Service.Infra.Timers
{
    public class PeriodicTimer : IPeriodicTimer
    {
        private readonly System.Threading.Timer _timer;
        private readonly IMainThread _mainThread;
        private readonly ILog _log;
        private readonly object _lockObj = new object();
        private Func<Task> _func;

        public PeriodicTimer(IMainThread mainThread, ILog log)
        {
            _mainThread = mainThread;
            _log = log;
            // Created with no due time, so nothing fires until Schedule calls Change.
            _timer = new System.Threading.Timer(SafeExecute);
        }

        public int CurrentIntervalMs { get; private set; }

        /// <summary>
        /// Stop sets the interval to 0, which turns this false.
        /// </summary>
        public bool IsEnabled => CurrentIntervalMs > 0;

        public void Schedule(int intervalMs, Func<Task> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            lock (_lockObj)
            {
                _func = func;
                CurrentIntervalMs = intervalMs;
                // Due time 0 runs the first tick at once. A period of 0 gives a single run, e.g.
                // Schedule(0, f) runs f once and IsEnabled stays false.
                _timer.Change(0, intervalMs);
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                CurrentIntervalMs = 0;
                _func = null;
            }
        }

        private void SafeExecute(object _)
        {
            // _func is read when the tick runs, so a tick queued before Stop finds null and
            // completes without work. Unwrap exposes the inner task so its exceptions reach the
            // continuation.
            _mainThread.InvokeAsync<Task>(() => _func?.Invoke() ?? Task.CompletedTask).Unwrap().ContinueWith(t =>
            {
                // Returning true marks every inner exception as handled, so none is rethrown.
                t.Exception?.Handle(ex =>
                {
                    _log.Info("Got exception while running timer.", ex);
                    return true;
                });
            });
        }
    }
}
