/*
 * Wraps a thread-pool timer so that a scheduled action runs on the UI thread. Schedule swaps in
 * the action and restarts the timer with a zero due time, and Stop disables the timer and drops
 * the action. Each tick is marshalled to the UI thread. Faults from the action are logged and
 * marked handled, so they are not left unobserved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain2.Timer;

namespace CalsaTra.Timer
{
    /// <summary>
    /// Runs its action on the UI thread at once and then every interval until stopped.
    /// </summary>
    public class UiPeriodicTimer : IPeriodicTimer
    {
        private readonly System.Threading.Timer _timer;
        private readonly IMainThread _mainThread;
        private readonly ILog _log;
        private readonly object _lockObj = new object();
        private Func<Task> _func;

        public UiPeriodicTimer(IMainThread mainThread, ILog log)
        {
            _mainThread = mainThread;
            _log = log;
            // Created without a due time, so the timer stays idle until Schedule is called.
            _timer = new System.Threading.Timer(SafeExecute);
        }

        public TimeSpan CurrentInterval { get; private set; }

        /// <summary>
        /// Stop sets the interval to zero. A Schedule with a zero interval also reads as disabled,
        /// although its first tick still runs.
        /// </summary>
        public bool IsEnabled => CurrentInterval > TimeSpan.Zero;

        public void Schedule(TimeSpan interval, Func<Task> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (_lockObj)
            {
                _func = action;
                CurrentInterval = interval;
                // A zero due time fires the first tick at once, so calling Schedule again restarts
                // the period from now.
                _timer.Change(TimeSpan.Zero, interval);
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                CurrentInterval = TimeSpan.Zero;
                _func = null;
            }
        }

        private void SafeExecute(object _)
        {
            // _func is read on the UI thread, so a tick queued before Stop does nothing.
            _mainThread.InvokeAsync(() => _func?.Invoke() ?? Task.CompletedTask)?.ContinueWith(t =>
            {
                t.Exception?.Handle(ex =>
                {
                    _log.Info("Got exception while running timer.", ex);
                    return true;
                });
            });
        }
    }
}
