/*
 * Republishes each notice from the service that Always On VPN was turned off temporarily as a
 * domain event. Timing information is resolved against the clock at mapping time.
 */
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.AlwaysOnVpn.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryTurnedOffEvent;
using DomainEvent = CalsaTra.Domain2.AlwaysOnVpn.Events.AlwaysOnVpnTemporaryTurnedOffEvent;

namespace CalsaTra.Infra.AppVersioning.ServiceEventsMappers
{
    public class AlwaysOnVpnTemporaryTurnedOffMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        private readonly IDateTime _dateTime;

        public AlwaysOnVpnTemporaryTurnedOffMapper(IEvents events, IMessagingServer serviceEvents,
            IDateTime dateTime) : base(events, serviceEvents)
        {
            _dateTime = dateTime;
        }

        /// <summary>
        /// As in the denied mapper, time left is taken at IDateTime.Now during mapping; IsForced is
        /// copied unchanged.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) =>
            new DomainEvent(source.TimeLeftAt(_dateTime.Now), source.IsForced);
    }
}
