/*
 * Converts the service's trusted-networks auto-connect change message into its domain event
 * through the Make step used by the shared mapper base.
 */
using System.Collections.Generic;
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class AutoConnectTrustedNetworksChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.AutoConnectTrustedNetworksChangedEvent, Domain2.Settings.TrustedNetworks.AutoConnectTrustedNetworksChangedEvent>
    {
        public AutoConnectTrustedNetworksChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.TrustedNetworks.AutoConnectTrustedNetworksChangedEvent Make(ServiceMessages.AutoConnectTrustedNetworksChangedEvent source)
        {
            // NewValue is turned into an option of a string list via ConvertToOption; IsForced and
            // RemoteWiFiSsids are passed straight through, the latter being an extra argument the
            // boolean setting events don't take.
            return new Domain2.Settings.TrustedNetworks.AutoConnectTrustedNetworksChangedEvent(
                source.NewValue.ConvertToOption<List<string>>(),
                source.IsForced,
                source.RemoteWiFiSsids);
        }
    }
}
