/*
 * Sends the app a contract message when the domain reports a change in user services. The message
 * carries only IsVpnServiceActive, copied from the domain event.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.User.EventsAdapters
{
    public class UserServicesChangedEventAdapter : ServiceMessageAdapterBase, IListen<UserServicesChangedEvent>
    {
        public UserServicesChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(UserServicesChangedEvent e)
        {
            return Send(new ServiceContracts.User.ServiceMessages.UserServicesChangedEvent
            {
                IsVpnServiceActive = e.IsVpnServiceActive
            });
        }
    }
}
