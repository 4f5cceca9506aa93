/*
 * Event carrying a country code and country name, both stored as given with no null check.
 */
namespace CalsaTra.Domain.IpInsights
{
    public class IpInsightCountryChangedEvent
    {
        public IpInsightCountryChangedEvent(string countryCode, string country)
        {
            CountryCode = countryCode;
            Country = country;
        }

        public string CountryCode { get;  }
        public string Country { get;  }
    }
}
