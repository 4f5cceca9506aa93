/*
 * Two adapters forward gateway domain events to clients: one sends the changed gateway list
 * converted item by item with MapHelper.Map, the other announces that the initial gateway load
 * failed.
 */
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Gateways;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Gateways;
using GatewaysChangedEvent = CalsaTra.Domain.Gateways.GatewaysChangedEvent;
using InitialGatewaysLoadFailedEvent = CalsaTra.Domain.Gateways.InitialGatewaysLoadFailedEvent;

namespace CalsaTra.Service.Communication.Gateways.EventsAdapters
{
    public class GatewaysChangedEventAdapter : ServiceMessageAdapterBase, IListen<GatewaysChangedEvent>
    {
        public GatewaysChangedEventAdapter(IMessagingClient clientCommunication) : base(clientCommunication)
        {
        }

        public Task Handle(GatewaysChangedEvent e)
        {
            // Select keeps the input order, so the distance ordering survives; ToList converts
            // every gateway before sending rather than leaving a deferred query.
            return Send(new ServiceContracts.Gateways.GatewaysChangedEvent
                {
                    GatewaysOrderedByDistance = e.GatewaysOrderedByDistance.Select(g => MapHelper.Map(g)).ToList(),
                }
            );
        }
    }

    public class InitialGatewaysLoadFailedEventAdapter : ServiceMessageAdapterBase, IListen<InitialGatewaysLoadFailedEvent>
    {
        public InitialGatewaysLoadFailedEventAdapter(IMessagingClient clientCommunication) : base(clientCommunication)
        {
        }

        public Task Handle(InitialGatewaysLoadFailedEvent e)
        {
            // Sends an empty contract message; no field of the domain event is read.
            return Send(new ServiceContracts.Gateways.InitialGatewaysLoadFailedEvent());
        }
    }
}
