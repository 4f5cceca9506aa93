/*
 * Maps the service's smart access DNS name change to the domain event and turns the service's
 * optional name pair into an optional SmartAccessInfo. EventMapperBase receives the event bus and
 * messaging server.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class SmartAccessDnsNameChangedEventMapper : EventMapperBase<SmartAccessDnsNameChangedEvent, Domain2.Settings.SmartAccess.SmartAccessDnsNameChangedEvent>
    {
        public SmartAccessDnsNameChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents) { }

        protected override Domain2.Settings.SmartAccess.SmartAccessDnsNameChangedEvent Make(SmartAccessDnsNameChangedEvent source)
        {
            // Value is read only when HasValue is true. Otherwise the domain event gets None; when
            // a value is present, its name and FQDN are copied into a new SmartAccessInfo.
            return new Domain2.Settings.SmartAccess.SmartAccessDnsNameChangedEvent(source.NewValue.HasValue ? new Domain2.Settings.SmartAccess.SmartAccessInfo(source.NewValue.Value.SmartAccessName, source.NewValue.Value.SmartAccessFqdn) : Option<Domain2.Settings.SmartAccess.SmartAccessInfo>.None, source.IsForced);
        }
    }
}
