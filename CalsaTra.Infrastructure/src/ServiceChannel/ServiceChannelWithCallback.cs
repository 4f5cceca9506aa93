/*
 * Base for duplex service clients: every new channel is created with this instance as the callback
 * target, and the callback is registered on the service right away. Because this runs inside
 * CreateOrGetChannel, registration is repeated after each reconnect, and a failed registration is
 * retried by the base class.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Service;
using CalsaTra.ServiceContracts;
using ServiceChannel_SharedDelayQueue = CalsaTra.Infrastructure.ServiceChannel.ServiceChannelBase.ISharedDelayQueue;

namespace CalsaTra.Infrastructure.ServiceChannel
{
    public abstract class ServiceChannelWithCallback<T> : ServiceChannelBase<T> where T : class, IServiceWithCallback
    {
        private readonly IInprocChannelFactory _channelFactory;
        private readonly string _endpoint;

        protected ServiceChannelWithCallback(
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

        protected override SafeChannel<T> CreateChannel()
        {
            // Passing this as the callback means the concrete subclass must implement the
            // service's callback contract.
            SafeChannel<T> channel = _channelFactory.Create<T>(_endpoint, this);
            channel.Proxy.RegisterCallback();

            Log.Info($"Registered callback for '{_endpoint}'");
            // Published for every new channel, in addition to the state-change event the base
            // class raises after a successful call.
            Events.PublishAndForget(new ServiceIsRunningEvent());
            
            return channel;
        }
    }
}
