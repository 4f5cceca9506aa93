/*
 * Turns the service's logged-in message into the app's UserLoggedInEvent. It keeps only the
 * organization identifier and the IsLoginOnline flag, copied unchanged, and reads no other field
 * of the source.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Infra.EventsFromService;
using ServiceUserLoggedInEvent = CalsaTra.ServiceContracts.LoginFlow.ServiceMessages.UserLoggedInEvent;

namespace CalsaTra.Infra.LoginFlow.ServiceEventsMappers
{
    public class UserLoggedInEventMapper
        : EventMapperBase<ServiceUserLoggedInEvent, UserLoggedInEvent>
    {
        public UserLoggedInEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override UserLoggedInEvent Make(ServiceUserLoggedInEvent source)
        {
            return new UserLoggedInEvent(source.OrganizationId, source.IsLoginOnline);
        }
    }
}
