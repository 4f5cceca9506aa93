using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.VpnProtocolDisabling;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    /// <summary>
    /// Tells the app which VPN technologies are disabled on this device. The list is mapped into a
    /// fresh array, so the message does not share the domain collection.
    /// </summary>
    public class DisabledVpnProtocolsChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<DisabledVpnProtocolsChangedEvent>
    {
        public DisabledVpnProtocolsChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(DisabledVpnProtocolsChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.DisabledVpnProtocolsChangedEvent
            {
                NewValue = e.NewValue.Select(MapHelper.Map).ToArray(),
            };

            return Send(message);
        }
    }
}
