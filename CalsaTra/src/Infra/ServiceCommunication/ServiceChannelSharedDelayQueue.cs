using System;
using System.Threading.Tasks;
using System.Threading.Channels;
using CalsaTra.Common.Domain.Log;

#nullable enable
namespace CalsaTra.Infra.ServiceCommunication
{
    /// <summary>
    /// Paces callers to the service: each Delay() call is released in FIFO order, at most one per
    /// DelayPeriod, by a single reader loop.
    /// </summary>
    public class ServiceChannelSharedDelayQueue : ISharedDelayQueue
    {
        public class Options
        {
            public Options(TimeSpan delay)
            {
                DelayPeriod = delay;
            }

            public TimeSpan DelayPeriod { get; }
        }

        private readonly ILog _log;
        private readonly Options _options;

        private readonly Channel<TaskCompletionSource<object?>> _waiters = Channel.CreateUnbounded<TaskCompletionSource<object?>>();

        public ServiceChannelSharedDelayQueue(ILog log, Options options)
        {
            _log = log;
            _options = options;
            // The reader loop runs for the object's lifetime and is not awaited.
            _ = StartReading();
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
                // A plain delay still paces the caller, though no longer in queue order.
                await Task.Delay(_options.DelayPeriod);
            }
        }

        /// <summary>
        /// Releases every queued waiter at once and bypasses pacing.
        /// </summary>
        public void ContinueAll()
        {
            while (_waiters.Reader.TryRead(out var tcs))
            {
                tcs.SetResult(null);
            }
        }

        private async Task StartReading()
        {
            while (true)
            {
                var tcs = await _waiters.Reader.ReadAsync();
                tcs.SetResult(null);
                // Each later waiter waits at least DelayPeriod after the previous release.
                await Task.Delay(_options.DelayPeriod);
            }
        }
    }
}
