/*
 * Turns the service's logged-out message into a new, empty UserLoggedOutEvent. No field of the
 * source is read, so the arrival of the message is the whole signal.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Infra.EventsFromService;
using ServiceUserLoggedOutEvent = CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.UserLoggedOutEvent;

namespace CalsaTra.Infra.LoginFlow.ServiceEventsMappers
{
    public class UserLoggedOutEventMapper
        : EventMapperBase<ServiceUserLoggedOutEvent, UserLoggedOutEvent>
    {
        public UserLoggedOutEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override UserLoggedOutEvent Make(ServiceUserLoggedOutEvent source)
        {
            return new UserLoggedOutEvent();
        }
    }
}
