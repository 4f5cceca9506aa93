/*
 * Converts the service's always-on VPN change message into the matching domain event by supplying
 * the Make step to the shared mapper base, which gets the events sink and messaging server from
 * the constructor.
 */
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class AlwaysOnVpnEnabledChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.AlwaysOnVpnEnabledChangedEvent, Domain2.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent>
    {
        public AlwaysOnVpnEnabledChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent Make(ServiceMessages.AlwaysOnVpnEnabledChangedEvent source)
        {
            // NewValue goes through ConvertToOption<bool>, so the domain event holds an option
            // instead of the wire value; IsForced is copied unchanged.
            return new Domain2.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent(
                source.NewValue.ConvertToOption<bool>(),
                source.IsForced);
        }
    }
}
