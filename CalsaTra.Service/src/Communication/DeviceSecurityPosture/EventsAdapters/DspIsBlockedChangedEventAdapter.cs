/*
 * Relays the domain DspIsBlockedChangedEvent to clients as the contract message of the same name.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Service.Communication.ServiceEvents;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.DeviceSecurityPosture.EventsAdapters
{
    public class DspIsBlockedChangedEventAdapter : ServiceMessageAdapterBase, IListen<DspIsBlockedChangedEvent>
    {
        public DspIsBlockedChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(DspIsBlockedChangedEvent e)
        {
            // Only NewValue is copied; the ServiceContracts alias tells the contract type apart
            // from the imported domain type with the same name.
            return Send(new ServiceContracts.DeviceSecurityPosture.ServiceMessages.DspIsBlockedChangedEvent {NewValue = e.NewValue});
        }
    }
}
