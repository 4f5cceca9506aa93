/*
 * Converts the service's VPN state-change event into the domain event. The mapping is exposed as a
 * static Map that Make calls.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Vpn.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceVpnStateChangedEvent = CalsaTra.ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent;

namespace CalsaTra.Infra.Vpn.ServiceEventsMappers
{
    public class VpnStateChangedEventMapper
        : EventMapperBase<ServiceVpnStateChangedEvent, VpnStateChangedEvent>
    {
        public VpnStateChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override VpnStateChangedEvent Make(ServiceVpnStateChangedEvent source)
        {
            return Map(source);
        }

        /// <summary>
        /// Public and static, so callers can convert an event without a mapper instance.
        /// ConnectionState and ConnectionInfo go through MapHelper, and an unmapped state or
        /// protocol throws.
        /// </summary>
        public static VpnStateChangedEvent Map(ServiceVpnStateChangedEvent source)
        {
            return new VpnStateChangedEvent(
                connectionState: MapHelper.Map(source.ConnectionState),
                connectionInfo: MapHelper.Map(source.ConnectionInfo));
        }
    }
}
