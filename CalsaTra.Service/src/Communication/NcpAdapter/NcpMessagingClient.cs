/*
 * Publishes service messages to connected clients through the pipe event source, logging before
 * and after each publish.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Messaging;
using BrareVan.Communication.Pipes.PubSub;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.NcpAdapter
{
    public class NcpMessagingClient : IMessagingClient
    {
        private readonly ILog _log;
        private readonly IEventSource _eventSource;

        public NcpMessagingClient(IEventSource eventSource, ILog log)
        {
            _log = log;
            _eventSource = eventSource;
            _log.Info("EventSource ready.");
        }

        public async Task Send<T>(T message) where T : IServiceMessage
        {
            _log.Info($"Publishing {message} message to clients.");
            try
            {
                // No cancellation token is passed, so a publish in progress is not cancelled from
                // here.
                await _eventSource.Publish(message, CancellationToken.None);
                _log.Info($"Message {message} published to clients.");
            }
            catch (Exception e)
            {
                // Failures are logged at Info level and swallowed, so Send's task completes
                // normally even when publishing fails and callers never see the exception.
                _log.Info($"Got exception while publishing {typeof(T)}.", e);
            }
        }
    }
}
