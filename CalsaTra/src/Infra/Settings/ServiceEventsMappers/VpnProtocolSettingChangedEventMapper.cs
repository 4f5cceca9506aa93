/*
 * Maps the service's VPN protocol setting change to the domain event and converts the protocol
 * selection type on the way. EventMapperBase receives the event bus and messaging server.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class VpnProtocolSettingChangedEventMapper : EventMapperBase<VpnProtocolSettingChangedEvent, Domain2.Settings.VpnProtocol.VpnProtocolSettingChangedEvent>
    {
        public VpnProtocolSettingChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.VpnProtocol.VpnProtocolSettingChangedEvent Make(VpnProtocolSettingChangedEvent source)
        {
            // MapHelper.Map converts a present selection into the domain selection type; an absent
            // value becomes None, and IsForced is copied.
            return new Domain2.Settings.VpnProtocol.VpnProtocolSettingChangedEvent(source.NewValue.HasValue ? MapHelper.Map(source.NewValue.Value) : Option<Domain2.Settings.VpnProtocol.VpnProtocolSettingSelection>.None, source.IsForced);
        }
    }
}
