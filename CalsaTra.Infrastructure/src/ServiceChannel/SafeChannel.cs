/*
 * Wraps a WCF proxy together with its ICommunicationObject view, so callers can use the typed
 * proxy while still watching the fault state and closing the channel. Close tries a graceful close
 * and falls back to Abort, so the channel is not left half-open.
 */
using System;
using System.ServiceModel;

namespace CalsaTra.Infrastructure.ServiceChannel
{
    public class SafeChannel<T> where T : class
    {
        private readonly ICommunicationObject _channel;

        /// <summary>
        /// Subscriptions are forwarded straight to the underlying channel's Faulted event; nothing
        /// is stored in this wrapper.
        /// </summary>
        public event EventHandler Faulted
        {
            add => _channel.Faulted += value;
            remove => _channel.Faulted -= value;
        }

        public T Proxy { get; }
        public bool IsFaulted => _channel.State == CommunicationState.Faulted;

        public SafeChannel(T instance)
        {
            Proxy = instance ?? throw new ArgumentNullException(nameof(instance));
            // The cast throws InvalidCastException if the instance is not a communication object;
            // proxies from ChannelFactory.CreateChannel implement it.
            _channel = (ICommunicationObject)instance;
        }

        public void Close()
        {
            try
            {
                _channel.Close();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                _channel.Abort();
            }
            catch (Exception)
            {
                _channel.Abort();
                throw;
            }
        }
    }
}
