/*
 * Base for service clients that need no callback: each new channel comes from the in-process
 * factory for a fixed endpoint name, while all calling, locking and retrying is inherited from
 * ServiceChannelBase.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Events;
using ServiceChannel_SharedDelayQueue = CalsaTra.Infrastructure.ServiceChannel.ServiceChannelBase.ISharedDelayQueue;

namespace CalsaTra.Infrastructure.ServiceChannel
{
    public abstract class ServiceChannelOneWay<T> : ServiceChannelBase<T> where T : class
    {
        private readonly IInprocChannelFactory _channelFactory;
        private readonly string _endpoint;

        protected ServiceChannelOneWay(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            string endpoint,
            ServiceChannel_SharedDelayQueue sharedDelayQueue
        ) : base(events, log, sharedDelayQueue)
        {
            _channelFactory = channelFactory;
            _endpoint = endpoint;
        }

        /// <summary>
        /// Called by CreateOrGetChannel each time the cached channel is missing or faulted, so each
        /// call yields a new, independent channel.
        /// </summary>
        protected override SafeChannel<T> CreateChannel()
        {
            return _channelFactory.Create<T>(_endpoint);
        }
    }
}
