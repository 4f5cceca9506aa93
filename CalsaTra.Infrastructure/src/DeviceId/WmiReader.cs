/*
 * Reads one property of a WMI class with a plain SELECT query. If the query throws, it logs the
 * exception as an error and returns null.
 */
using System;
using System.Linq;
using System.Management;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Infrastructure.DeviceId
{
    public static class WmiReader
    {
        public static string Query(ILog log, string wmiClass, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    "SELECT " + property + " FROM " + wmiClass);

                using var collection = searcher.Get();

                // Objects whose value is null or whitespace are skipped. The first remaining value
                // is returned, or null if there is none.
                return collection.OfType<ManagementObject>()
                    .Select(o => o.GetPropertyValue(property)?.ToString())
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
            }
            catch (Exception e)
            {
                log.Error("Exception while reading " + wmiClass + "." + property, e);
                return null;
            }
        }
    }
}
