/*
 * Maps the service's LAN access change message to the domain LanAccessSettingChangedEvent. The
 * constructor passes the event bus and messaging server to EventMapperBase, and Make builds each
 * domain event.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class LanAccessSettingChangedEventMapper : EventMapperBase<LanAccessSettingChangedEvent, Domain2.Settings.LanAccess.LanAccessSettingChangedEvent>
    {
        public LanAccessSettingChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.LanAccess.LanAccessSettingChangedEvent Make(LanAccessSettingChangedEvent source)
        {
            // The new value is wrapped as an Option with ConvertToOption, and IsForced passes
            // through as is.
            return new Domain2.Settings.LanAccess.LanAccessSettingChangedEvent(source.NewValue.ConvertToOption(), source.IsForced);
        }
    }
}
