/*
 * Relays the domain DspIsPreliminaryBlockedEvent to clients as the like-named contract message,
 * through the base class's Send.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Service.Communication.ServiceEvents;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.DeviceSecurityPosture.EventsAdapters
{
    public class DspIsPreliminaryBlockedEventAdapter : ServiceMessageAdapterBase, IListen<DspIsPreliminaryBlockedEvent>
    {
        public DspIsPreliminaryBlockedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(DspIsPreliminaryBlockedEvent e)
        {
            // Copies NewValue alone; the full ServiceContracts path is needed because the bare
            // name resolves to the imported domain event.
            return Send(new ServiceContracts.DeviceSecurityPosture.ServiceMessages.DspIsPreliminaryBlockedEvent { NewValue = e.NewValue});
        }
    }
}
