/*
 * Turns the service's update-failed message into the domain update-attempt-failed event for the
 * shared mapper base; the file enables nullable reference annotations.
 */
#nullable enable

namespace CalsaTra.Infra.Updates.ServiceEventsMappers
{
    public class UpdateAttemptFailedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateFailedEvent, CalsaTra.Domain2.Updates.UpdateAttemptFailedEvent>
    {
        public UpdateAttemptFailedEventMapper(
            CalsaTra.Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override CalsaTra.Domain2.Updates.UpdateAttemptFailedEvent Make(CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateFailedEvent source)
        {
            // The source message is not read; the domain event is created empty, so only the fact
            // of the failure is passed on.
            return new CalsaTra.Domain2.Updates.UpdateAttemptFailedEvent();
        }
    }
}
