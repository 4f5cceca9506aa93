/*
 * Maps the service's smart access remote setting change to the domain event. EventMapperBase
 * receives the event bus and messaging server, and Make builds each domain event.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class SmartAccessRemoteSettingChangedEventMapper : EventMapperBase<SmartAccessRemoteSettingChangedEvent, Domain2.Settings.SmartAccess.SmartAccessRemoteSettingChangedEvent>
    {
        public SmartAccessRemoteSettingChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.SmartAccess.SmartAccessRemoteSettingChangedEvent Make(SmartAccessRemoteSettingChangedEvent source)
        {
            // Only SmartAccessEnabled is carried over; this event has no Option value and no
            // IsForced flag.
            return new Domain2.Settings.SmartAccess.SmartAccessRemoteSettingChangedEvent(source.SmartAccessEnabled);
        }
    }
}
