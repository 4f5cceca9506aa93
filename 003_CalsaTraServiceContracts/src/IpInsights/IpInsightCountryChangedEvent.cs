using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.IpInsights
{
    [ExcludeFromCodeCoverage]
    public class IpInsightCountryChangedEvent : IServiceMessage
    {
        public string CountryCode { get; set; }
        public string Country { get; set; }
    }
}
