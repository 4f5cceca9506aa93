/*
 * Implements a SynchronizationContext whose posted callbacks all run in order on whichever thread
 * calls RunOnCurrentThread. Post and Send enqueue into a blocking queue, and Send also waits on an
 * event that WrapSend sets after the callback. RunOnCurrentThread publishes a TaskScheduler bound
 * to this context and then drains the queue. Stop closes the queue, so the loop exits once the
 * queued items have run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.MainThread
{
    public sealed class SingleThreadSynchronizationContext : SynchronizationContext
    {
        private readonly Action<string, Exception> _logError;

        /// <summary>
        /// Unbounded queue of callback and state pairs, consumed only by the loop in
        /// RunOnCurrentThread.
        /// </summary>
        private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _msgQueue =
            new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

        /// <summary>
        /// Completed by RunOnCurrentThread, so Scheduler awaiters wait until the loop thread is
        /// running.
        /// </summary>
        private readonly TaskCompletionSource<TaskScheduler> _completionSource =
            new TaskCompletionSource<TaskScheduler>();

        public SingleThreadSynchronizationContext(Action<string, Exception> logError = null)
        {
            _logError = logError;
        }

        public Task<TaskScheduler> Scheduler => _completionSource.Task;

        /// <summary>
        /// Turns false as soon as Stop has been called, even while queued items are still draining.
        /// </summary>
        public bool IsAcceptingWork => !_msgQueue.IsAddingCompleted;

        public override void Post(SendOrPostCallback d, object state)
        {
            TryEnqueue(d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            var syncEvent = new ManualResetEvent(false);
            // If the queue is already closed, Send returns at once without running the callback.
            if (!TryEnqueue(WrapSend, (d, state, syncEvent))) return;
            syncEvent.WaitOne();
        }

        public void RunOnCurrentThread()
        {
            SetSynchronizationContext(this);
            // SetResult can succeed only once, so a second call to RunOnCurrentThread throws here.
            _completionSource.SetResult(TaskScheduler.FromCurrentSynchronizationContext());
            // TryTake with an infinite timeout returns false only after Stop has been called and
            // the queue is empty, so work queued before Stop still runs.
            while (_msgQueue.TryTake(out var ctx, Timeout.Infinite))
            {
                try
                {
                    ctx.Key(ctx.Value);
                }
                catch (Exception e)
                {
                    // A failing callback is logged and the loop carries on with the next item.
                    _logError?.Invoke($"Unhandled exception on the main thread.", e);
                }
            }
        }

        public void Stop()
        {
            _msgQueue.CompleteAdding();
        }

        private bool TryEnqueue(SendOrPostCallback d, object state)
        {
            // Fast check; Add can still throw if Stop happens in between, which the catch turns
            // into false.
            if (_msgQueue.IsAddingCompleted)
            {
                return false;
            }

            try
            {
                _msgQueue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private static void WrapSend(object state)
        {
            var (syncContextCallback, o, syncEvent) = ((SendOrPostCallback, object, ManualResetEvent))state;
            try
            {
                syncContextCallback(o);
            }
            finally
            {
                // The finally releases the Send caller even when the callback throws; the
                // exception itself then reaches the loop's catch.
                syncEvent.Set();
            }
        }
    }
}
