/*
 * Base for adapters that send domain events out as service messages; it keeps the injected
 * messaging client and its protected Send returns that client's Send task.
 */
using System.Threading.Tasks;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.Service.Communication.ServiceEvents
{
    public abstract class ServiceMessageAdapterBase
    {
        private readonly IMessagingClient _messagingClient;

        protected ServiceMessageAdapterBase(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        protected Task Send(IServiceMessage message)
        {
            return _messagingClient.Send(message);
        }
    }
}
