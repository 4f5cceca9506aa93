/*
 * Spaces out waiting callers: each Delay call queues a waiter, and a loop started by the
 * constructor releases one waiter then pauses DelayPeriod before the next. Waiters are therefore
 * released in arrival order, at most one per period. ContinueAll releases every waiter still
 * queued at once.
 */
using System;
using System.Threading.Tasks;
using System.Threading.Channels;
using CalsaTra.Common.Domain.Log;

#nullable enable
namespace CalsaTra.Infrastructure.ServiceChannel
{
    public class ServiceChannelSharedDelayQueue : ServiceChannelBase.ISharedDelayQueue
    {
        public class Options
        {
            public Options(TimeSpan delayPeriod)
            {
                DelayPeriod = delayPeriod;
            }

            public TimeSpan DelayPeriod { get; }
        }

        private readonly ILog _log;
        private readonly Options _options;

        /// <summary>
        /// Unbounded, so TryWrite is expected to succeed; the plain delay in Delay covers the case
        /// where it does not.
        /// </summary>
        private readonly Channel<TaskCompletionSource<object?>> _waiters = Channel.CreateUnbounded<TaskCompletionSource<object?>>();

        public ServiceChannelSharedDelayQueue(ILog log, Options options)
        {
            _log = log;
            _options = options;
            StartReading();
        }

        public async Task Delay()
        {
            var tcs = new TaskCompletionSource<object?>();
            if (_waiters.Writer.TryWrite(tcs))
            {
                await tcs.Task;
            }
            else
            {
                _log.Error("Channel writer.TryWrite(tcs) returned false. This is unexpected behavior.");
                await Task.Delay(_options.DelayPeriod);
            }
        }

        public void ContinueAll()
        {
            // TryRead removes each waiter from the channel, so the reading loop cannot complete
            // the same one a second time.
            while (_waiters.Reader.TryRead(out var tcs))
            {
                tcs.SetResult(null);
            }
        }

        /// <summary>
        /// Runs for the object's lifetime and is not awaited. For example, with a one-second period
        /// three callers queued together resume at about 0, 1 and 2 seconds.
        /// </summary>
        private async Task StartReading()
        {
            while (true)
            {
                var tcs = await _waiters.Reader.ReadAsync();
                tcs.SetResult(null);
                await Task.Delay(_options.DelayPeriod);
            }
        }
    }
}
