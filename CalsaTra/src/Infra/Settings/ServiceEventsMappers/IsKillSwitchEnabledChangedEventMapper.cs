/*
 * Converts the service's kill-switch change message into its domain event by supplying the Make
 * step to the shared mapper base.
 */
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class IsKillSwitchEnabledChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.IsKillSwitchEnabledChangedEvent, Domain2.Settings.KillSwitch.IsKillSwitchEnabledChangedEvent>
    {
        public IsKillSwitchEnabledChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.KillSwitch.IsKillSwitchEnabledChangedEvent Make(ServiceMessages.IsKillSwitchEnabledChangedEvent source)
        {
            // NewValue becomes an option via ConvertToOption<bool>; IsForced is copied as is.
            return new Domain2.Settings.KillSwitch.IsKillSwitchEnabledChangedEvent(source.NewValue.ConvertToOption<bool>(), source.IsForced);
        }
    }
}
