/*
 * Decides whether the current Wi-Fi matches any trusted entry and logs the reason. An entry
 * matches only when every criterion passes, checked in order: SSID, BSSID, security type, gateway,
 * device IP, then DNS. Because && short-circuits, only the first failing criterion is logged
 * through Reject. A criterion left unset in the entry always passes, and a network without an SSID
 * is never trusted.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    public class WifiTrustEvaluator : IWifiTrustEvaluator
    {
        /// <summary>
        /// Compared only to add a Location Services hint to the BSSID rejection log; it plays no
        /// part in matching.
        /// </summary>
        private const string UnreadableBssid = "000000000000";
        private readonly ILog _log;

        public WifiTrustEvaluator(ILog log)
        {
            _log = log;
        }

        public bool IsTrusted(WiFiNetwork current, List<RemoteWiFiInfo> config)
        {
            if (current == null || !current.Ssid.HasValue)
            {
                _log.Info("Wi-Fi trust: current network has no SSID, treating as untrusted");
                return false;
            }

            // Any stops at the first matching entry, so later entries are neither evaluated nor
            // logged.
            bool matched = config.Any(network => Matches(current, network));
            _log.Info(matched ? "Wi-Fi trust: matched a trusted network entry, treating as trusted" : "Wi-Fi trust: no trusted network entry matched, treating as untrusted");
            return matched;
        }

        private bool Matches(WiFiNetwork current, RemoteWiFiInfo network)
        {
            return SsidMatches(current, network) &&
                   BssidMatches(current, network) &&
                   SecurityTypeMatches(current, network) &&
                   DefaultGatewayMatches(current, network) &&
                   DeviceIpMatches(current, network) &&
                   DnsServersMatch(current, network);
        }

        private static bool SsidMatches(WiFiNetwork current, RemoteWiFiInfo network)
        {
            // Ordinal comparison is case-sensitive, so "Home" and "home" differ; SSID mismatches
            // are not logged, keeping entries for other networks silent.
            return string.Equals(current.Ssid.Value, network.Ssid, StringComparison.Ordinal);
        }

        private bool BssidMatches(WiFiNetwork current, RemoteWiFiInfo network)
        {
            // A null or empty BSSID list accepts any access point; otherwise the device BSSID must
            // equal one entry exactly, case included.
            List<string> bssids = network.Bssid.IfNull(new List<string>());
            if (bssids.Count == 0)
            {
                return true;
            }
            if (bssids.Any(b => string.Equals(b, current.Bssid, StringComparison.Ordinal)))
            {
                return true;
            }
            return Reject($"BSSID does not match any of the {bssids.Count} configured{DescribeBssidProblem(current.Bssid)}");
        }

        private bool SecurityTypeMatches(WiFiNetwork current, RemoteWiFiInfo network)
        {
            // Unknown device security never matches, even when the configured type is also
            // Unknown.
            if (!network.SecurityType.HasValue || (network.SecurityType.Value == current.SecurityType && current.SecurityType != WiFiSecurityType.Unknown))
            {
                return true;
            }
            return Reject($"security type {current.SecurityType} does not match configured {network.SecurityType.Value}");
        }

        private bool DefaultGatewayMatches(WiFiNetwork current, RemoteWiFiInfo network)
        {
            // A device with no IPv4 gateway cannot match an IPv4 criterion.
            if (!network.DefaultGatewayIp.HasValue || network.DefaultGatewayIp.Value.Equals(current.DefaultGateway))
            {
                return true;
            }
            return Reject(current.DefaultGateway == null
                ? $"device has no IPv4 default gateway, configured {network.DefaultGatewayIp.Value}"
                : $"default gateway {current.DefaultGateway} does not match configured {network.DefaultGatewayIp.Value}");
        }

        /// <summary>
        /// A configured range rejects a device with no IPv4 address before containment is tested.
        /// </summary>
        private bool DeviceIpMatches(WiFiNetwork current, RemoteWiFiInfo network)
        {
            if (!network.DeviceIpRange.HasValue)
            {
                return true;
            }
            if (current.DeviceIp == null)
            {
                return Reject($"device has no IPv4 address, configured range {network.DeviceIpRange.Value}");
            }
            return network.DeviceIpRange.Value.Contains(current.DeviceIp)
                ? true
                : Reject($"device IP {current.DeviceIp} is outside configured range {network.DeviceIpRange.Value}");
        }

        private bool DnsServersMatch(WiFiNetwork current, RemoteWiFiInfo network)
        {
            // Example: configured [A, B] with device [B] passes, while device [B, C] fails.
            List<IPAddress> configured = network.DnsServers.IfNull(new List<IPAddress>());
            if (configured.Count == 0)
            {
                return true;
            }
            // Without this check, All over an empty device list would pass vacuously.
            if (current.DnsServers.Count == 0)
            {
                return Reject($"device reports no IPv4 DNS servers, configured [{string.Join(", ", configured)}]");
            }
            // Order does not matter; every current DNS server must be among the configured ones.
            return current.DnsServers.All(configured.Contains)
                ? true
                : Reject($"device DNS [{string.Join(", ", current.DnsServers)}] is not a subset of configured [{string.Join(", ", configured)}]");
        }

        /// <summary>
        /// Always returns false, so each check can return its result directly as a failure.
        /// </summary>
        private bool Reject(string reason)
        {
            _log.Info($"Wi-Fi trust: rejected a trusted network entry: {reason}");
            return false;
        }

        private static string DescribeBssidProblem(string bssid)
        {
            // The result is appended to the BSSID rejection message; an empty string adds nothing.
            if (string.IsNullOrEmpty(bssid))
            {
                return " (device BSSID unavailable)";
            }
            return bssid == UnreadableBssid
                ? " (device BSSID is all zeroes - check that Windows Location Services is enabled)"
                : string.Empty;
        }
    }
}
