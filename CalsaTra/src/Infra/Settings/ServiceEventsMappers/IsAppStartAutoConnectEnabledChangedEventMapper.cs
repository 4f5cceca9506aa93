/*
 * Converts the service's app-start auto-connect change message into the domain event through the
 * Make step the shared mapper base calls.
 */
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class IsAppStartAutoConnectEnabledChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.IsAppStartAutoConnectEnabledChangedEvent, Domain2.Settings.AutoConnect.IsAppStartAutoConnectEnabledChangedEvent>
    {
        public IsAppStartAutoConnectEnabledChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.AutoConnect.IsAppStartAutoConnectEnabledChangedEvent Make(ServiceMessages.IsAppStartAutoConnectEnabledChangedEvent source)
        {
            // The boolean NewValue is wrapped as an option by ConvertToOption<bool>, and IsForced
            // is passed through, the same shape as the other boolean settings mappers.
            return new Domain2.Settings.AutoConnect.IsAppStartAutoConnectEnabledChangedEvent(
                source.NewValue.ConvertToOption<bool>(), 
                source.IsForced);
        }
    }
}
