/*
 * Converts the service's local VPN IP event into the domain event, parsing the address text into
 * an IPAddress.
 */
using System.Net;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;

namespace CalsaTra.Infra.Vpn.ServiceEventsMappers
{
    public class LocalVpnIpChangedEventMapper
        : EventMapperBase<LocalVpnIpChangedEvent, Domain2.Vpn.Events.LocalVpnIpChangedEvent>
    {
        public LocalVpnIpChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override Domain2.Vpn.Events.LocalVpnIpChangedEvent Make(LocalVpnIpChangedEvent source)
        {
            return new Domain2.Vpn.Events.LocalVpnIpChangedEvent(
                source.LocalIp != null
                    ? IPAddress.Parse(source.LocalIp)
                    : null);
        }
    }
}
