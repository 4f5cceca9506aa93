/*
 * Passes the country code and country name from the service's IP-insight message into the app's
 * IpInsightCountryChangedEvent, in that constructor order. Nothing is converted or checked, and
 * Make is the only override.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.IpInsights;
using CalsaTra.Infra.EventsFromService;
using ServiceIpInsightCountryChangedEvent = CalsaTra.ServiceContracts.IpInsights.IpInsightCountryChangedEvent;

namespace CalsaTra.Infra.Vpn.ServiceEventsMappers
{
    public class IpInsightCountryChangedEventMapper
        : EventMapperBase<ServiceIpInsightCountryChangedEvent, IpInsightCountryChangedEvent>
    {
        public IpInsightCountryChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override IpInsightCountryChangedEvent Make(ServiceIpInsightCountryChangedEvent source)
        {
            return new IpInsightCountryChangedEvent(source.CountryCode, source.Country);
        }
    }
}
