/*
 * Event carrying a country code and a country name, both stored as given without checks.
 */
namespace CalsaTra.Domain2.IpInsights;

public class IpInsightCountryChangedEvent
{
    public IpInsightCountryChangedEvent(string countryCode, string country)
    {
        CountryCode = countryCode;
        Country = country;
    }

    public string CountryCode { get; }
    public string Country { get; }
}
