/*
 * Through EventMapperBase, republishes each AlwaysOnVpnTemporaryOffAllowedEvent from the service
 * as the domain AlwaysOnVpnTemporaryTurnOffAllowedEvent.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.AlwaysOnVpn.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryOffAllowedEvent;
using DomainEvent = CalsaTra.Domain2.AlwaysOnVpn.Events.AlwaysOnVpnTemporaryTurnOffAllowedEvent;

namespace CalsaTra.Infra.AppVersioning.ServiceEventsMappers
{
    public class AlwaysOnVpnTemporaryOffAllowedMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public AlwaysOnVpnTemporaryOffAllowedMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// IsForced is the only value copied.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent(source.IsForced);
    }
}
