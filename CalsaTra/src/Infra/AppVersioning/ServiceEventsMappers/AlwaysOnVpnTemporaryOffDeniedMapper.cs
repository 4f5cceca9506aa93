/*
 * Republishes each denial of temporary Always On VPN turn-off from the service as a domain event.
 * Timing information is resolved against the clock at mapping time.
 */
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.AlwaysOnVpn.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryOffDeniedEvent;
using DomainEvent = CalsaTra.Domain2.AlwaysOnVpn.Events.AlwaysOnVpnTemporaryTurnOffDeniedEvent;

namespace CalsaTra.Infra.AppVersioning.ServiceEventsMappers
{
    public class AlwaysOnVpnTemporaryOffDeniedMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        private readonly IDateTime _dateTime;

        public AlwaysOnVpnTemporaryOffDeniedMapper(IEvents events, IMessagingServer serviceEvents,
            IDateTime dateTime) : base(events, serviceEvents)
        {
            _dateTime = dateTime;
        }

        /// <summary>
        /// TimeLeftAt is evaluated with IDateTime.Now when the message arrives, so the value
        /// reflects receipt time. A fake IDateTime makes it repeatable in tests.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) =>
            new DomainEvent(source.TimeLeftAt(_dateTime.Now), source.IsForced);
    }
}
