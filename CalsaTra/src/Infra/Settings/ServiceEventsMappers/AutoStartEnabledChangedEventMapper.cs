/*
 * Converts the service's auto-start change message into the domain auto-start event via the Make
 * step the shared mapper base calls.
 */
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class AutoStartEnabledChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.AutoStartEnabledChangedEvent, Domain2.Settings.AutoStart.AutoStartEnabledChangedEvent>
    {
        public AutoStartEnabledChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.AutoStart.AutoStartEnabledChangedEvent Make(ServiceMessages.AutoStartEnabledChangedEvent source)
        {
            // NewValue is wrapped as an option through ConvertToOption<bool>; IsForced is
            // forwarded unchanged.
            return new Domain2.Settings.AutoStart.AutoStartEnabledChangedEvent(source.NewValue.ConvertToOption<bool>(), source.IsForced);
        }
    }
}
