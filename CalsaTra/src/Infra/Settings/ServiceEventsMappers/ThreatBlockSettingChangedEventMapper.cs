/*
 * Maps the service's threat block setting change to the domain ThreatBlockSettingChangedEvent.
 * EventMapperBase receives the event bus and messaging server, and Make builds each domain event.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class ThreatBlockSettingChangedEventMapper : EventMapperBase<ThreatBlockSettingChangedEvent, Domain2.Settings.ThreatBlock.ThreatBlockSettingChangedEvent>
    {
        public ThreatBlockSettingChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.ThreatBlock.ThreatBlockSettingChangedEvent Make(ThreatBlockSettingChangedEvent source)
        {
            // ConvertToOption turns the service value into an Option for the domain event, and
            // IsForced is copied unchanged.
            return new Domain2.Settings.ThreatBlock.ThreatBlockSettingChangedEvent(source.NewValue.ConvertToOption(), source.IsForced);
        }
    }
}
