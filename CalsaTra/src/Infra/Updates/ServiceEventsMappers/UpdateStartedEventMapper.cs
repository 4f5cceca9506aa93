/*
 * Turns the service's update-started message into the domain update-started event for the shared
 * mapper base.
 */
#nullable enable

namespace CalsaTra.Infra.Updates.ServiceEventsMappers
{
    public class UpdateStartedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateStartedEvent, CalsaTra.Domain2.Updates.UpdateStartedEvent>
    {
        public UpdateStartedEventMapper(
            CalsaTra.Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override CalsaTra.Domain2.Updates.UpdateStartedEvent Make(CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateStartedEvent source)
        {
            // Nothing is read from the source; each call creates a new empty domain event.
            return new CalsaTra.Domain2.Updates.UpdateStartedEvent();
        }
    }
}
