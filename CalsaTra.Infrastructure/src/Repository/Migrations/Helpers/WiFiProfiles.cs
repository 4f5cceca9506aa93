/*
 * Builds a map from WiFi profile name to SSID, covering every WLAN interface that WlanClient
 * reports. Each interface lists its profiles, and each profile's XML goes through
 * WiFiProfileXmlParser. A profile is kept only if it yields exactly one SSID. Failures at the
 * client, interface or profile level are logged as warnings, and whatever was collected is still
 * returned.
 */
using System;
using System.Collections.Generic;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository.Migrations.Helpers;
using SimpleWifi.Win32;
using SimpleWifi.Win32.Interop;

namespace CalsaTra.Infrastructure.Repository.Migrations.Helpers
{
    public class WiFiProfiles : IWiFiProfiles
    {
        private readonly ILog _log;

        public WiFiProfiles(ILog log)
        {
            _log = log;
        }

        public IReadOnlyDictionary<string, string> GetSsidsByProfileName()
        {
            // Ordinal keys, so profile names that differ only by case stay separate.
            var ssidsByProfileName = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                var wlanClient = new WlanClient();
                if (wlanClient.Interfaces == null)
                {
                    // No interfaces means an empty map; the same happens when creating the client
                    // throws.
                    return ssidsByProfileName;
                }

                foreach (var wiFiInterface in wlanClient.Interfaces)
                {
                    // Each interface catches its own failures, so one broken interface does not
                    // stop the others.
                    AddInterfaceProfiles(wiFiInterface, ssidsByProfileName);
                }
            }
            catch (Exception exception)
            {
                _log.Warn("Exception while trying to read WiFi profiles", exception);
            }

            return ssidsByProfileName;
        }

        private void AddInterfaceProfiles(
            WlanInterface wiFiInterface,
            Dictionary<string, string> ssidsByProfileName)
        {
            try
            {
                foreach (var profile in wiFiInterface.GetProfiles())
                {
                    AddProfile(wiFiInterface, profile.profileName, ssidsByProfileName);
                }
            }
            catch (Exception exception)
            {
                _log.Warn("Exception while trying to list WiFi profiles of an interface", exception);
            }
        }

        private void AddProfile(
            WlanInterface wiFiInterface,
            string profileName,
            Dictionary<string, string> ssidsByProfileName)
        {
            // The first interface to report a profile name wins; the same name on later interfaces
            // is skipped before its XML is fetched.
            if (string.IsNullOrEmpty(profileName) || ssidsByProfileName.ContainsKey(profileName))
            {
                return;
            }

            try
            {
                var ssids = WiFiProfileXmlParser.GetSsids(wiFiInterface.GetProfileXml(profileName));
                // Exactly one SSID is stored. Zero SSIDs, from an empty or unreadable profile, are
                // skipped silently, and more than one is only logged.
                if (ssids.Count == 1)
                {
                    ssidsByProfileName.Add(profileName, ssids[0]);
                }
                else if (ssids.Count > 1)
                {
                    _log.Warn(
                        $"A WiFi profile declares {ssids.Count} different SSIDs, it cannot be migrated to a single trusted network");
                }
            }
            catch (Exception exception)
            {
                _log.Warn("Exception while trying to read a WiFi profile", exception);
            }
        }
    }
}
