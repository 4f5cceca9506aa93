/*
 * Relays the domain logged-out event to the app as a contract UserLoggedOutEvent through the
 * inherited Send, with no fields set from the domain event.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.LoginFlow.ServiceMessages;
using IListen = CalsaTra.Common.Domain.Events.IListen<CalsaTra.Domain.User.Events.UserLoggedOutEvent>;

namespace CalsaTra.Service.Communication.LoginFlow.EventsAdapters
{
    public class UserLoggedOutEventAdapter : ServiceMessageAdapterBase, IListen
    {
        public UserLoggedOutEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(CalsaTra.Domain.User.Events.UserLoggedOutEvent e)
        {
            // Both imported namespaces define UserLoggedOutEvent, hence the full names.
            return Send(new CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.UserLoggedOutEvent());
        }
    }
}
