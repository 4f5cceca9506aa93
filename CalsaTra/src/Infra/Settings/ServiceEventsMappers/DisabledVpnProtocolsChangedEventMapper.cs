/*
 * Converts the service's disabled-VPN-protocols message into the domain event by mapping each
 * listed protocol through MapHelper inside the Make step of the shared mapper base.
 */
using System.Linq;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class DisabledVpnProtocolsChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.DisabledVpnProtocolsChangedEvent, Domain2.Settings.VpnProtocol.DisabledVpnProtocolsChangedEvent>
    {
        public DisabledVpnProtocolsChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.VpnProtocol.DisabledVpnProtocolsChangedEvent Make(ServiceMessages.DisabledVpnProtocolsChangedEvent source)
        {
            // Unlike the other settings mappers there is no option wrapping and no IsForced;
            // Select is deferred, so MapHelper.Map runs for each element only when the sequence is
            // enumerated.
            return new Domain2.Settings.VpnProtocol.DisabledVpnProtocolsChangedEvent(source.NewValue.Select(x => MapHelper.Map(x)));
        }
    }
}
