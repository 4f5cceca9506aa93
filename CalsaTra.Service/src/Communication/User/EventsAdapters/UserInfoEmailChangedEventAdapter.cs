/*
 * Passes a domain user email change on to the app as a contract message. Email is copied
 * unchanged, whatever its value, and the message carries nothing else.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.User.EventsAdapters
{
    public class UserInfoEmailChangedEventAdapter : ServiceMessageAdapterBase, IListen<UserInfoEmailChangedEvent>
    {
        public UserInfoEmailChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(UserInfoEmailChangedEvent e)
        {
            return Send(new ServiceContracts.User.ServiceMessages.UserInfoEmailChangedEvent
            {
                Email = e.Email
            });
        }
    }
}
