/*
 * Tells clients the local VPN address has changed, sending it as text.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.Vpn.EventsAdapters
{
    public class LocalVpnIpChangedEventAdapter : ServiceMessageAdapterBase, IListen<LocalVpnIpChangedEvent>
    {
        public LocalVpnIpChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }
        
        public Task Handle(LocalVpnIpChangedEvent e)
        {
            // The parameterless Match branch gives null, so with no connection info LocalIp is
            // sent as null; otherwise the connection's LocalIp is turned into a string.
            return Send(new ServiceContracts.Vpn.ServiceMessages.LocalVpnIpChangedEvent() { LocalIp = e.VpnConnectionInfo.Match(()=> null, info => info.LocalIp.ToString()) });
        }
    }
}
