/*
 * Converts the service's Wi-Fi auto-connect change message into the domain event of the same name.
 * The constructor only passes the event bus and the messaging server to EventMapperBase; this
 * class supplies Make.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class IsWiFiAutoConnectEnabledChangedEventMapper : EventMapperBase<IsWiFiAutoConnectEnabledChangedEvent, Domain2.Settings.AutoConnect.IsWiFiAutoConnectEnabledChangedEvent>
    {
        public IsWiFiAutoConnectEnabledChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.AutoConnect.IsWiFiAutoConnectEnabledChangedEvent Make(IsWiFiAutoConnectEnabledChangedEvent source)
        {
            // NewValue becomes an Option through ConvertToOption, and IsForced is copied
            // unchanged.
            return new Domain2.Settings.AutoConnect.IsWiFiAutoConnectEnabledChangedEvent(source.NewValue.ConvertToOption(), source.IsForced);
        }
    }
}
