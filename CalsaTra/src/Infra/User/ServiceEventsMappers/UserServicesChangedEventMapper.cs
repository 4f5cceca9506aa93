/*
 * Converts the service's UserServicesChangedEvent into the domain event, carrying over only
 * IsVpnServiceActive, with EventMapperBase doing the wiring.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using ServiceUserServicesChangedEvent = CalsaTra.ServiceContracts.User.ServiceMessages.UserServicesChangedEvent;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    public class UserServicesChangedEventMapper
        : EventMapperBase<ServiceUserServicesChangedEvent, UserServicesChangedEvent>
    {
        public UserServicesChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Copies the single flag as is; no other source field is read.
        /// </summary>
        protected override UserServicesChangedEvent Make(ServiceUserServicesChangedEvent source)
        {
            return new UserServicesChangedEvent(
                source.IsVpnServiceActive);
        }
    }
}
