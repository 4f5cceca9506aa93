/*
 * Reports the running Windows version, computed once on the first property read and cached in
 * fields. Init starts from Environment.OSVersion, then replaces the name, major version and build
 * with values from the WMI Win32_OperatingSystem query. Registry values under CurrentVersion are
 * used where WMI parsing fails or the query throws. All registry reads go through one generic
 * helper that yields default instead of throwing for wrong types or access errors.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Os;
using CalsaTra.Infrastructure.General;

#nullable enable
namespace CalsaTra.Infrastructure.Os
{
    public class CurrentOs : IOsInfo
    {
        /// <summary>
        /// The key every registry fallback reads from.
        /// </summary>
        private const string CurrentVersionSubKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private readonly ILog _log;
        private bool _isInitialized;
        private string? _friendlyName;
        private string? _version;
        private int _major;
        private int? _build;
        private int? _revision;

        public CurrentOs(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Any property's first read runs Init, which fills every field and returns this, so the
        /// field can be taken from the same expression.
        /// </summary>
        public string? FriendlyName => _isInitialized ? _friendlyName : Init()._friendlyName;
        public string? Version => _isInitialized ? _version : Init()._version;
        public int Major => _isInitialized ? _major : Init()._major;
        public int? Build => _isInitialized ? _build : Init()._build;
        public int? Revision => _isInitialized ? _revision : Init()._revision;

        private CurrentOs Init()
        {
            _isInitialized = true;
            // These Environment values are what remains if the WMI query fails; on success the
            // name and version are overwritten.
            _friendlyName = Environment.OSVersion.VersionString;
            _version = $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}";
            // The revision (UBR) comes only from the registry, whether or not WMI succeeds.
            _revision = GetRevisionNumber();

            try
            {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                var os = searcher.Get().OfType<ManagementObject>().First();

                var productCaption = os.GetPropertyValue("Caption")?.ToString() ?? "(no caption)";
                var productVersion = os.GetPropertyValue("Version")?.ToString() ?? "(no version)";
                _friendlyName = $"{productCaption} {productVersion}";

                // For example, "10.0.22631" splits into "10", "0", "22631", giving major 10 and
                // build 22631. With "(no version)" both parses fail, and the registry or
                // Environment values are used.
                var versionParts = productVersion.Split('.');
                _major = int.TryParse(versionParts.First(), out var parsedMajor)
                    ? parsedMajor
                    : GetCurrentMajorVersion();

                // Build has to be parsed before we determine whether OS is Windows 10 or Windows 11
                _build = int.TryParse(versionParts.Last(), out var parsedBuild)
                    ? parsedBuild
                    : GetCurrentBuildNumber();

                // With build 22631 the version becomes "11.0" and with 19045 it becomes "10.0"; a
                // null build fails the comparison and also gives "10.0".
                if (productVersion.StartsWith("10"))
                {
                    // We can't distinguish between Windows 10 and Windows 11 by version (both are 10.0.*), so we have to rely on build number
                    // Windows 10 build: 19045
                    // Windows 11 build: 22000 and greater
                    _version = _build >= /*min Windows 11 build number*/ 22000
                        ? "11.0"
                        : "10.0";
                }

                // A missing or non-ushort service pack value counts as 0, so the suffix, such as "
                // SP v1.0", is added only when one part is non-zero.
                var servicePackMajor = (os.GetPropertyValue("ServicePackMajorVersion") as ushort?) ?? 0;
                var servicePackMinor = (os.GetPropertyValue("ServicePackMinorVersion") as ushort?) ?? 0;
                if (servicePackMajor > 0 || servicePackMinor > 0)
                {
                    _friendlyName += $" SP v{servicePackMajor}.{servicePackMinor}";
                }
            }
            catch (Exception ex)
            {
                // After a failure the name and version keep their Environment values, while major
                // and build come from the registry fallbacks.
                _log.Error($"Exception while getting OS version info", ex);

                _major = GetCurrentMajorVersion();
                _build = GetCurrentBuildNumber();
            }

            // For example, "Microsoft Windows 11 Pro 10.0.22631" becomes "Windows 11 Pro
            // 10.0.22631".
            _friendlyName = _friendlyName.Replace("Microsoft", string.Empty).Trim();

            return this;
        }

        /// <summary>
        /// Falls back to Environment's major version when the registry value is missing or not an
        /// int.
        /// </summary>
        private int GetCurrentMajorVersion()
        {
            var edition = GetValueFromCurrentVersionRegistryKey<int?>("CurrentMajorVersionNumber");
            return edition ?? Environment.OSVersion.Version.Major;
        }

        /// <summary>
        /// CurrentBuild is stored as a string; the result is null when it is missing or cannot be
        /// parsed, and only the unparsable case is logged here.
        /// </summary>
        private int? GetCurrentBuildNumber()
        {
            var build = GetValueFromCurrentVersionRegistryKey<string>("CurrentBuild");
            if (build is null)
            {
                return null;
            }

            if (int.TryParse(build, out var buildInt))
            {
                return buildInt;
            }

            _log.Error($"Unexpected value in '{CurrentVersionSubKey}' 'CurrentBuild': " + build);
            return null;
        }

        private int? GetRevisionNumber()
        {
            return GetValueFromCurrentVersionRegistryKey<int?>("UBR");
        }

        /// <summary>
        /// Returns default(T) when the key or value is missing or has another type, both logged, or
        /// on a registry access exception, not logged. For int? a stored DWORD matches, so the
        /// caller gets the number.
        /// </summary>
        private T? GetValueFromCurrentVersionRegistryKey<T>(string value)
        {
            try
            {
                using var pathKey = Registry.LocalMachine.OpenSubKey(CurrentVersionSubKey);
                var result = pathKey?.GetValue(value);

                if (result is T typedResults)
                {
                    return typedResults;
                }

                _log.Error($"Unexpected value type in '{CurrentVersionSubKey}' '{value}': {result?.GetType().Name ?? "NULL"} ({result})");
                return default;
            }
            catch (Exception ex) when (ex.IsRegistryAccessException())
            {
                return default;
            }
        }
    }
}
