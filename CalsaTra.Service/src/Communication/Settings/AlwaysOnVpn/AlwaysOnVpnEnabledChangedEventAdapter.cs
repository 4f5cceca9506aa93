/*
 * Turns each AlwaysOnVpnEnabledChangedEvent from the domain into the service-contract message of
 * the same name and passes it to Send, which it inherits from ServiceMessageAdapterBase. NewValue
 * and IsForced are copied as they are, and Handle returns the Task that Send gives back.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Service.Communication.ServiceEvents;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class AlwaysOnVpnEnabledChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<AlwaysOnVpnEnabledChangedEvent>
    {
        public AlwaysOnVpnEnabledChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(AlwaysOnVpnEnabledChangedEvent e)
        {
            var message = (new ServiceContracts.Settings.ServiceMessages.AlwaysOnVpnEnabledChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            });

            return Send(message);
        }
    }
}
