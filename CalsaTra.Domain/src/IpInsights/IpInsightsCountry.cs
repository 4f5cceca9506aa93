/*
 * Listens to both online and offline IP insight changes through their base type. It republishes
 * only when the country code differs from the last one seen.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain.IpInsights
{
    public class IpInsightsCountry : IListen<IpInsightsChangedEvent>
    {
        private readonly IEvents _events;
        private string _lastCountryCode;

        public IpInsightsCountry(IEvents events)
        {
            _events = events;
        }

        public Task Handle(IpInsightsChangedEvent e) => SyncTask.Run(() =>
        {
            // The first event publishes unless its code is null, because _lastCountryCode starts
            // null.
            if (_lastCountryCode == e.NewValue.CountryCode) return;
            _lastCountryCode = e.NewValue.CountryCode;
            _events.PublishAndForget(new IpInsightCountryChangedEvent(e.NewValue.CountryCode, e.NewValue.Country));
        });
    }
}
