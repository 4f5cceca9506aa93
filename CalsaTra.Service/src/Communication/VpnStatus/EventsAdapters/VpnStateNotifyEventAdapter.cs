/*
 * Forwards domain VPN state notifications to the app. The inner state-change event is converted by
 * VpnStateChangedEventAdapter.Map and wrapped in the contract message.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.VpnStatus;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.Service.Communication.Vpn.EventsAdapters;

namespace CalsaTra.Service.Communication.VpnStatus.EventsAdapters
{
    public class VpnStateNotifyEventAdapter : ServiceMessageAdapterBase, IListen<VpnStateNotifyEvent>
    {
        public VpnStateNotifyEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        /// <summary>
        /// An exception from the inner conversion leaves Handle before Send, so no message goes
        /// out.
        /// </summary>
        public Task Handle(VpnStateNotifyEvent e)
        {
            return Send(new ServiceContracts.VpnStatus.ServiceMessages.VpnStateNotifyEvent()
            {
                VpnStateChangedEvent = VpnStateChangedEventAdapter.Map(e.VpnStateChangedEvent)
            });
        }
    }
}
