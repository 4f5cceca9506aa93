/*
 * Converts the service's email-changed event into the domain UserInfoEmailChangedEvent by copying
 * its Email, with EventMapperBase doing the wiring.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using ServiceUserInfoEmailChangedEvent = CalsaTra.ServiceContracts.User.ServiceMessages.UserInfoEmailChangedEvent;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    public class UserInfoEmailChangedEventMapper
        : EventMapperBase<ServiceUserInfoEmailChangedEvent, UserInfoEmailChangedEvent>
    {
        public UserInfoEmailChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Email is passed through unchanged; no validation or null check happens here.
        /// </summary>
        protected override UserInfoEmailChangedEvent Make(ServiceUserInfoEmailChangedEvent source)
        {
            return new UserInfoEmailChangedEvent(
                source.Email);
        }
    }
}
