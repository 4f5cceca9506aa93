/*
 * Maps the service's Wi-Fi change message to the domain WiFiChangedEvent for trusted networks.
 * EventMapperBase receives the event bus and messaging server.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class WiFiChangedEventMapper : EventMapperBase<WiFiChangedEvent, CalsaTra.Domain2.Settings.TrustedNetworks.WiFiChangedEvent>
    {
        public WiFiChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.TrustedNetworks.WiFiChangedEvent Make(WiFiChangedEvent source)
        {
            // The second argument is IsTrusted, not IsForced as in the other mappers; NewValue
            // goes through ConvertToOption.
            return new Domain2.Settings.TrustedNetworks.WiFiChangedEvent(source.NewValue.ConvertToOption(), source.IsTrusted);
        }
    }
}
