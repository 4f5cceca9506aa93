/*
 * Copies the service's kill-switch failure message into the app's KillSwitchFailedEvent field by
 * field: the exception text, whether enabling failed and whether the kill switch file was missing.
 * KillSwitchFailedHandler uses these fields to pick the dialog title and text.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.KillSwitch;
using CalsaTra.Infra.EventsFromService;
using ServiceKillSwitchFailedEvent = CalsaTra.ServiceContracts.KillSwitch.KillSwitchFailedEvent;

namespace CalsaTra.Infra.KillSwitch.ServiceEventsMappers
{
    public class KillSwitchFailedEventMapper
        : EventMapperBase<ServiceKillSwitchFailedEvent, KillSwitchFailedEvent>
    {
        public KillSwitchFailedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override KillSwitchFailedEvent Make(ServiceKillSwitchFailedEvent source)
        {
            return new KillSwitchFailedEvent(source.ExceptionInfo, source.FailedToEnable, source.IsKillSwitchFileNotFound);
        }
    }
}
