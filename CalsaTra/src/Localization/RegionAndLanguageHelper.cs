/*
 * Reads the user's country or region from Windows through kernel32 calls and returns it as text,
 * using the user's nation geo ID and default locale. Any exception is passed to the optional
 * logger and an empty string is returned instead.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using CalsaTra.Domain.Localization;

namespace CalsaTra.Localization
{
    public class RegionAndLanguageHelper : IRegionAndLanguageHelper
    {
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
            internal static extern int GetUserGeoID(GeoClass geoClass);

            [DllImport("kernel32.dll")]
            internal static extern int GetUserDefaultLCID();

            [DllImport("kernel32.dll")]
            internal static extern int GetGeoInfo(int geoId, int geoType, StringBuilder lpGeoData, int cchData, int langid);

            internal enum GeoClass
            {
                Region = 14,
                Nation = 16
            }
        }

        public string GetMachineCountryOrRegion(SysGeoType geoType, Action<string, Exception> logAction = null)
        {
            try
            {
                int geoId = NativeMethods.GetUserGeoID(NativeMethods.GeoClass.Nation);
                int lcid = NativeMethods.GetUserDefaultLCID();

                var sb = new StringBuilder(100);
                // geoType chooses which text is fetched and lcid sets its language; the return
                // value is ignored, so if the call fails the builder stays empty and an empty
                // string comes back, as it does for text that does not fit the 100-character
                // buffer.
                NativeMethods.GetGeoInfo(geoId, (int)geoType, sb, sb.Capacity, lcid);
                return sb.ToString().Trim();
            }
            catch (Exception e)
            {
                // Covers failures such as the native library not loading; with no logAction the
                // error is dropped.
                logAction?.Invoke("Could not get GetMachineCountryOrRegion", e);
            }

            return String.Empty;
        }
    }
}
