/*
 * Forwards a change of the IP-derived country to clients as the contract
 * IpInsightCountryChangedEvent.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Service.Communication.ServiceEvents;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.IpInsights
{
    public class IpInsightCountryChangedEventAdapter : ServiceMessageAdapterBase, IListen<IpInsightCountryChangedEvent>
    {
        public IpInsightCountryChangedEventAdapter(IMessagingClient clientCommunication) : base(clientCommunication)
        {
        }

        public Task Handle(IpInsightCountryChangedEvent e)
        {
            // Both the country code and the country are copied as they stand; no other field of
            // the domain event is carried over.
            return Send(new ServiceContracts.IpInsights.IpInsightCountryChangedEvent
            {
                CountryCode = e.CountryCode,
                Country = e.Country
            });
        }
    }
}
