/*
 * Relays the domain logged-in event to the app as the contract UserLoggedInEvent, copying
 * OrganizationId and IsLoginOnline, and passes it to the inherited Send.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.LoginFlow.ServiceMessages;
using IListen = CalsaTra.Common.Domain.Events.IListen<CalsaTra.Domain.User.Events.UserLoggedInEvent>;

namespace CalsaTra.Service.Communication.LoginFlow.EventsAdapters
{
    public class UserLoggedInEventAdapter : ServiceMessageAdapterBase, IListen
    {
        public UserLoggedInEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(CalsaTra.Domain.User.Events.UserLoggedInEvent e)
        {
            // Both imported namespaces define UserLoggedInEvent, so both sides are written out in
            // full.
            return Send(new CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.UserLoggedInEvent
            {
                OrganizationId = e.OrganizationId,
                IsLoginOnline = e.IsLoginOnline
            });
        }
    }
}
