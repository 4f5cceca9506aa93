/*
 * Maps the service's threat protect setting change to the domain ThreatProtectSettingChangedEvent.
 * EventMapperBase receives the event bus and messaging server, while Make builds each domain
 * event.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class ThreatProtectSettingChangedEventMapper : EventMapperBase<ThreatProtectSettingChangedEvent, Domain2.Settings.ThreatProtect.ThreatProtectSettingChangedEvent>
    {
        public ThreatProtectSettingChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.ThreatProtect.ThreatProtectSettingChangedEvent Make(ThreatProtectSettingChangedEvent source)
        {
            // The new value is converted into an Option through ConvertToOption, and IsForced
            // passes through unchanged.
            return new Domain2.Settings.ThreatProtect.ThreatProtectSettingChangedEvent(source.NewValue.ConvertToOption(), source.IsForced);
        }
    }
}
