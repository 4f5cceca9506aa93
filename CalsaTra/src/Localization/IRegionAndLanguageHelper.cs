/*
 * Contract returning the machine's country or region as a string; logAction is optional and
 * defaults to null.
 */
using CalsaTra.Domain.Localization;
using System;

namespace CalsaTra.Localization
{
    public interface IRegionAndLanguageHelper
    {
        string GetMachineCountryOrRegion(SysGeoType geoType, Action<string, Exception> logAction = null);
    }
}
