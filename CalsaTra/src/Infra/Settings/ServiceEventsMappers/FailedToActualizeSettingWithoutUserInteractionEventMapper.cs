/*
 * Converts the service's report of a setting that could not be applied without user interaction
 * into the domain failure event, translating the failed-action enum and carrying the exception
 * text.
 */
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class FailedToActualizeSettingWithoutUserInteractionEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.FailedToActualizeSettingWithoutUserInteractionEvent, Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent>
    {
        public FailedToActualizeSettingWithoutUserInteractionEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent Make(ServiceMessages.FailedToActualizeSettingWithoutUserInteractionEvent source)
        {
            // ExceptionToString is passed as plain text, so the domain event gets the failure
            // description without any exception object.
            return new Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent(Map(source.FailedAction), source.ExceptionToString);
        }

        private Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent.FailedActionType Map(CalsaTra.ServiceContracts.Settings.ServiceMessages.FailedToActualizeSettingWithoutUserInteractionEvent.FailedActionType fa)
        {
            // Only IsAutoStartEnabledSetting has its own domain value; any other service value,
            // including ones this switch doesn't name, maps to Other, so the switch never throws
            // on an unexpected value.
            return fa switch
            {
                ServiceMessages.FailedToActualizeSettingWithoutUserInteractionEvent.FailedActionType.IsAutoStartEnabledSetting => Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent.FailedActionType.IsAutoStartEnabledSetting,
                _ => Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent.FailedActionType.Other,
            };
        }
    }
}
