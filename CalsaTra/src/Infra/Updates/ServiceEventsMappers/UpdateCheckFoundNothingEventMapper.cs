/*
 * Turns the service's no-updates message into the domain event reporting that an update check
 * found nothing, via the shared mapper base.
 */
#nullable enable

namespace CalsaTra.Infra.Updates.ServiceEventsMappers
{
    public class UpdateCheckFoundNothingEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<CalsaTra.ServiceContracts.Update.ServiceMessages.NoUpdatesEvent, CalsaTra.Domain2.Updates.UpdateCheckFoundNothingEvent>
    {
        public UpdateCheckFoundNothingEventMapper(
            CalsaTra.Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override CalsaTra.Domain2.Updates.UpdateCheckFoundNothingEvent Make(CalsaTra.ServiceContracts.Update.ServiceMessages.NoUpdatesEvent source)
        {
            // No data is copied from the source; the event's arrival alone is what the domain
            // receives.
            return new CalsaTra.Domain2.Updates.UpdateCheckFoundNothingEvent();
        }
    }
}
