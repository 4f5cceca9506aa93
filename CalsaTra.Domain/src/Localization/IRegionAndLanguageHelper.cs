/*
 * Reads machine country or region data for a geo type, with optional logging.
 */
using System;

namespace CalsaTra.Domain.Localization
{
    public interface IRegionAndLanguageHelper
    {
        string GetMachineCountryOrRegion(SysGeoType geoType, Action<string, Exception> logAction = null);
    }
}
