using Microsoft.Win32;
using CalsaTra.Common.Domain.Os;
using System;
using System.Linq;
using System.Management;
using System.Security;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Common.Infra.Os
{
    /// <summary>
    /// Reports the running Windows version. Every property triggers Init on its first read and then
    /// returns the cached fields. Init starts from Environment.OSVersion and the registry UBR
    /// value. It then queries WMI Win32_OperatingSystem for the caption, version and service pack,
    /// and falls back to registry values when WMI fails. The friendly name has "Microsoft" removed.
    /// Version reads "11.0" for builds 22000 and above, because Windows 11 still reports 10.0.
    /// </summary>
    public class CurrentOs : IOsInfo
    {
        private readonly ILog _log;
        private bool _isInitialized;
        private string _friendlyName;
        private string _version;
        private int _major;
        private int? _build;
        private int? _revision;

        public CurrentOs(ILog log)
        {
            _log = log;
        }

        public string FriendlyName => _isInitialized
            ? _friendlyName
            : Init()._friendlyName;

        public string Version => _isInitialized
            ? _version
            : Init()._version;

        public int Major => _isInitialized
            ? _major
            : Init()._major;

        public int? Build => _isInitialized
            ? _build
            : Init()._build;

        public int? Revision => _isInitialized
            ? _revision
            : Init()._revision;

        private CurrentOs Init()
        {
            _isInitialized = true;

            _friendlyName = Environment.OSVersion.VersionString;
            // This "Major.Minor" value remains the answer unless the WMI version starts with "10".
            _version = $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}";
            _revision = GetRevisionNumber();

            try
            {
                var wmiObject = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                var valueCollection = wmiObject.Get();
                // First throws when the query returns no objects, which sends control to the
                // fallback in the catch block.
                var wmiOsVersionInformation = valueCollection
                    .OfType<ManagementObject>()
                    .First();

                var windowsEditionName = wmiOsVersionInformation.GetPropertyValue("Caption")?.ToString() ?? "(no caption)";
                var version = wmiOsVersionInformation.GetPropertyValue("Version")?.ToString() ?? "(no version)";
                _friendlyName = $"{windowsEditionName} {version}";

                // For example, "10.0.22631" gives major 10, build 22631 and _version "11.0".
                // "10.0.19045" gives "10.0".
                var versions = version.Split('.');
                _major = int.TryParse(versions.First(), out var major)
                    ? major
                    : GetCurrentMajorVersion();
                _build = int.TryParse(versions.Last(), out var build)
                    ? build
                    : GetCurrentBuildNumber();

                if (version.StartsWith("10")) // means both Win10 and Win11, returns 10.0 even for Win11
                {
                    _version = _build >= 22000
                        ? "11.0"
                        : "10.0";
                }

                // A missing or non-ushort value counts as 0, so the suffix appears only when a
                // service pack is present.
                var spMajor = wmiOsVersionInformation.GetPropertyValue("ServicePackMajorVersion") as ushort? ?? 0;
                var spMinor = wmiOsVersionInformation.GetPropertyValue("ServicePackMinorVersion") as ushort? ?? 0;
                if (spMajor > 0 || spMinor > 0)
                {
                    _friendlyName += $" SP v{spMajor}.{spMinor}";
                }
            }
            catch (Exception exception)
            {
                // After a WMI failure, _friendlyName keeps the Environment string and _version
                // keeps the Environment major.minor value.
                _log.Error("Exception while getting OS version info", exception);

                _major = GetCurrentMajorVersion();
                _build = GetCurrentBuildNumber();
            }

            // For example, "Microsoft Windows 11 Pro 10.0.22631" becomes "Windows 11 Pro
            // 10.0.22631".
            _friendlyName = _friendlyName
                .Replace("Microsoft", string.Empty)
                .Trim();

            return this;
        }

        private int GetCurrentMajorVersion()
        {
            // A missing value, or one that is not an int, falls back to the major version from
            // Environment.OSVersion.
            return GetValueFromCurrentVersionRegistryKey<int?>("CurrentMajorVersionNumber")
                ?? Environment.OSVersion.Version.Major;

        }

        /// <summary>
        /// CurrentBuild is read as a string and parsed. A non-numeric value is logged and yields
        /// null, as does a missing value.
        /// </summary>
        private int? GetCurrentBuildNumber()
        {
            if (GetValueFromCurrentVersionRegistryKey<string>("CurrentBuild") is { } buildNumber)
            {
                if (int.TryParse(buildNumber, out var build))
                {
                    return build;
                }

                _log.Error($"Unexpected value in 'SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion' 'CurrentBuild': {buildNumber}");
            }

            return null;
        }
        private int? GetRevisionNumber()
        {
            return GetValueFromCurrentVersionRegistryKey<int?>("UBR");
        }

        /// <summary>
        /// Returns default (null for int? and string) on non-Windows systems, when the key or value
        /// is missing, or when the type does not match T. Registry access exceptions also return
        /// default without being logged. Any other exception propagates to the caller.
        /// </summary>
        private T GetValueFromCurrentVersionRegistryKey<T>(string value)
        {
            if (!OperatingSystem.IsWindows())
                return default;

            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);
                var obj = key?.GetValue(value);
                // A missing value also fails this test, so it is logged as "NULL" before default
                // is returned.
                if (obj is T t)
                {
                    return t;
                }

                _log.Error($"Unexpected value type in 'SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion' '{value}': {obj?.GetType().Name ?? "NULL"} ({obj})");
                return default;
            }
            catch (Exception ex) when (RegistryHelper.IsRegistryAccessException(ex))
            {
                return default;
            }
        }
    }
}
