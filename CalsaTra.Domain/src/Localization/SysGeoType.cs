/*
 * Kinds of geographic data, numbered from 1 to 18 with no zero member, so default(SysGeoType)
 * matches no name. The value passed to IRegionAndLanguageHelper selects which item of region data
 * it returns.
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
        /// <summary>
        /// GeoName and GeoId follow GeoCurrencySymbol in order, as 17 and 18.
        /// </summary>
        GeoName = 17,
        GeoId = 18,
    }
}
