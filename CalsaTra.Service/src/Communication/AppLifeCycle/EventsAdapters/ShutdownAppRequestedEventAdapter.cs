/*
 * Turns the domain ShutdownAppRequestedEvent into a ShutdownAppCmd sent to connected clients
 * through the messaging client held by ServiceMessageAdapterBase.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.AppLifecycle;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.AppLifeCycle.EventsAdapters
{
    public class ShutdownAppRequestedEventAdapter : ServiceMessageAdapterBase, IListen<ShutdownAppRequestedEvent>
    {
        public ShutdownAppRequestedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(ShutdownAppRequestedEvent a)
        {
            // The command has no fields; the returned task is the messaging client's Send task.
            return Send(new ShutdownAppCmd());
        }
    }
}
