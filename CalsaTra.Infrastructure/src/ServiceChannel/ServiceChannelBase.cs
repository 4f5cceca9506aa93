/*
 * Serializes calls to a WCF service and retries them until the service answers, recreating the
 * channel after every communication failure. Each Invoke takes an async lock and runs
 * CallWithRetry. CallWithRetry gets a channel from CreateOrGetChannel, which reuses the cached
 * SafeChannel unless it is missing or faulted. On a retryable error, OnServiceCallException
 * publishes ServiceNotRunningEvent and closes the channel. The method then awaits the shared delay
 * queue before the next try. The first success after a failure publishes ServiceIsRunningEvent and
 * calls ContinueAll on the queue. A channel fault also triggers OnChannelFaulted, which runs a
 * no-op retried call to bring the channel back.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Service;
using DalnoTro.Utils;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Infrastructure.ServiceChannel
{
    public abstract class ServiceChannelBase
    {
        /// <summary>
        /// Declared in the non-generic base so that one interface type is shared by every
        /// ServiceChannelBase&lt;T&gt;, whatever T is.
        /// </summary>
        public interface ISharedDelayQueue
        {
            Task Delay();
            void ContinueAll();
        }
    }

    public abstract class ServiceChannelBase<T> : ServiceChannelBase where T : class
    {
        private const uint TryCountForLoggingNoise = 10;
        private const uint TryCountForExcessiveLoggingNoise = 100;

        /// <summary>
        /// Guards _channel and _isServiceRunning: every Invoke holds it for the whole call,
        /// including every retry and delay.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();

        protected readonly IEvents Events;
        protected readonly ILog Log;
        private readonly ISharedDelayQueue _sharedDelayQueue;

        /// <summary>
        /// Cached channel; null until the first call and again after CloseChannel.
        /// </summary>
        private SafeChannel<T> _channel;
        /// <summary>
        /// Tracks the last observed state, so ServiceIsRunningEvent is published only on the change
        /// from not running to running.
        /// </summary>
        private bool _isServiceRunning;

        protected ServiceChannelBase(IEvents events, ILog log, ISharedDelayQueue sharedDelayQueue)
        {
            Events = events;
            Log = log;
            _sharedDelayQueue = sharedDelayQueue;
        }

        protected async Task<R> Invoke<R>(Func<T, R> serviceCall)
        {
            using (await _asyncLock.LockAsync())
            {
                return await CallWithRetry(serviceCall);
            }
        }

        /// <summary>
        /// Adapts an action to the value-returning overload by returning a dummy Void, so both
        /// overloads share one locking and retry path.
        /// </summary>
        protected async Task Invoke(Action<T> serviceCall)
        {
            await Invoke<Void>(delegate(T x)
            {
                serviceCall(x);
                return new Void();
            });
        }

        protected SafeChannel<T> CreateOrGetChannel()
        {
            if (_channel != null && _channel.IsFaulted == false)
            {
                return _channel;
            }

            CloseChannel();

            _channel = CreateChannel();
            // Subscribing here lets a fault start recovery in OnChannelFaulted even when no call
            // is in progress.
            _channel.Faulted += OnChannelFaulted;
            return _channel;
        }

        private void CloseChannel()
        {
            try
            {
                var channel = _channel;
                if (channel == null)
                {
                    return;
                }

                // The field is cleared before Close, so a failing Close still leaves no stale
                // channel behind. Unsubscribing first keeps the close or abort from re-entering
                // OnChannelFaulted.
                _channel = null;
                channel.Faulted -= OnChannelFaulted;
                channel.Close();
            }
            catch (Exception e)
            {
                // Errors from SafeChannel.Close that it rethrows are logged and swallowed here, so
                // a retry loop is never broken by a failed close.
                Log.Error("Failed to close channel", e);
            }
        }

        protected abstract SafeChannel<T> CreateChannel();

        /// <summary>
        /// The base implementation translates nothing: it sets dex to null and returns false.
        /// Overrides may map a FaultException to a domain exception.
        /// </summary>
        protected virtual bool TranslateToDomainException(FaultException fex, out DomainException dex)
        {
            dex = null;
            return false;
        }

        private async void OnChannelFaulted(object sender, EventArgs e)
        {
            try
            {
                // The delegate ignores the proxy and returns null, so the only effect is
                // CallWithRetry's side effects: a new channel, the running or not-running events,
                // and retries until the service answers. It goes through the lock's DoIfNotLocked.
                await _asyncLock.DoIfNotLocked(() => CallWithRetry<object>(delegate { return null; }));
            }
            catch (Exception ex)
            {
                Log.Error($"OnChannelFaulted({typeof(T).Name}) unexpected exception while recreating channel", ex);
            }
        }

        private async Task<R> CallWithRetry<R>(Func<T, R> serviceCall)
        {
            // There is no upper bound on i: the loop ends only on success or on an exception that
            // IsCommunicationException rejects, and that exception propagates to the caller.
            for (uint i = 0; ; i++)
            {
                try
                {
                    SafeChannel<T> channel = CreateOrGetChannel();
                    // CreateOrGetChannel is inside the try, so failures while creating the
                    // channel, such as a callback registration, are retried as well.
                    R result = serviceCall(channel.Proxy);
                    OnServiceIsRunning();
                    return result;
                }
                catch (Exception ex) when (IsCommunicationException(ex))
                {
                    OnServiceCallException(i, ex);
                    await _sharedDelayQueue.Delay();
                }
            }
        }

        private void OnServiceIsRunning()
        {
            if (_isServiceRunning)
            {
                return;
            }

            Events.PublishAndForget(new ServiceIsRunningEvent());
            _isServiceRunning = true;
            // Called only on the change to running, after the event and flag are set.
            _sharedDelayQueue.ContinueAll();
        }

        private void OnServiceCallException(uint iteration, Exception ex)
        {
            WriteReducedLog(iteration, ex);

            // Published on every failed try, not only on the first one.
            Events.PublishAndForget(new ServiceNotRunningEvent());
            _isServiceRunning = false;

            // Closing here makes the next iteration build a fresh channel instead of reusing a
            // broken one.
            CloseChannel();
        }

        private void WriteReducedLog(uint iteration, Exception ex)
        {
            // The first failure is logged with the exception. Later ones are logged without it, by
            // try number: tries 11, 21 … 91, then 101, 201 and so on.
            if (iteration == 0)
            {
                Log.Warn($"Try {iteration + 1} to call wcf service failed.", ex);
            }
            // Each `TryCountForLoggingNoise` tries below `TryCountForExcessiveLoggingNoise`
            // each `TryCountForExcessiveLoggingNoise` afterwards
            else if ((iteration < TryCountForExcessiveLoggingNoise && iteration % TryCountForLoggingNoise == 0)
                     || (iteration % TryCountForExcessiveLoggingNoise == 0))
            {
                Log.Warn($"Try {iteration + 1} to call wcf service failed.");
            }
        }

        private static bool IsCommunicationException(Exception ex)
        {
            // FaultException derives from CommunicationException, but it carries an answer from
            // the service, so it is not retried and goes to the caller. Timeouts and disposed
            // channels are retried like other communication errors.
            return ex is CommunicationException && ex is FaultException == false
                   || ex is TimeoutException
                   || ex is ObjectDisposedException;
        }
    }
}
