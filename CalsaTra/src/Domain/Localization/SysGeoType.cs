/*
 * Windows geo-information type identifiers with explicit values from 1 to 18 and no gaps; the
 * numbers follow the Windows SYSGEOTYPE values, so they must not be renumbered.
 */
namespace CalsaTra.Domain.Localization
{
    public enum SysGeoType
    {
        GeoNation = 1,
        GeoLatitude = 2,
        GeoLongitude = 3,
        GeoIso2 = 4,
        GeoIso3 = 5,
        GeoRfc1766 = 6,
        GeoLcid = 7,
        GeoFriendlyName = 8,
        GeoOfficialName = 9,
        GeoTimezones = 10,
        GeoOfficialLanguages = 11,
        GeoIsoUnNumber = 12,
        GeoParent = 13,
        GeoDialingCode = 14,
        GeoCurrencyCode = 15,
        GeoCurrencySymbol = 16,
        GeoName = 17,
        GeoId = 18,
    }
}
