/*
 * Turns the service's gateway-change message into the app's GatewaysChangedEvent, which carries
 * the gateways in the service's distance order together with an identifier lookup. Make is the
 * only override, and the constructor only forwards the app's event bus and the service message
 * source to EventMapperBase.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Infra.EventsFromService;
using System.Linq;
using ServiceGatewaysChangedEvent = CalsaTra.ServiceContracts.Gateways.GatewaysChangedEvent;

namespace CalsaTra.Infra.Gateways.ServiceEventsMappers
{
    public class GatewaysChangedEventMapper
        : EventMapperBase<ServiceGatewaysChangedEvent, GatewaysChangedEvent>
    {
        public GatewaysChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// The lookup dictionary is keyed by gateway identifier and built from the same list.
        /// </summary>
        protected override GatewaysChangedEvent Make(ServiceGatewaysChangedEvent source)
        {
            // ToList builds the list once, so the list and the dictionary hold the same mapped
            // Gateway objects.
            var gateways = source.GatewaysOrderedByDistance.Select(MapHelper.Map).ToList();
            // ToDictionary throws if two gateways share an identifier.
            return new GatewaysChangedEvent(
                gateways,
                new DictionaryWithFallback<Gateway>(gateways.ToDictionary(g => g.Identifier)));
        }
    }
}
