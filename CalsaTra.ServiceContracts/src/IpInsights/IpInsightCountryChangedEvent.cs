using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.IpInsights
{
    /// <summary>
    /// Tells the app the country IP insights report, as a code and a name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IpInsightCountryChangedEvent : IServiceMessage
    {
        public string CountryCode { get; set; }
        public string Country { get; set; }
    }
}
