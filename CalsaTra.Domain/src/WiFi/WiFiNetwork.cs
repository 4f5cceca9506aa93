/*
 * Immutable snapshot of a Wi-Fi connection that normalizes two inputs. A null or empty SSID
 * becomes None, and a null DNS list becomes an empty array, so consumers can test Ssid.HasValue
 * and read DnsServers.Count without null checks. Other values, including a null device IP or
 * gateway, are kept as given.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.WiFi
{
    public class WiFiNetwork
    {
        public WiFiNetwork(string ssid, string profileName, string bssid, WiFiSecurityType securityType, IPAddress deviceIp, IPAddress defaultGateway, IReadOnlyList<IPAddress> dnsServers)
        {
            Ssid = string.IsNullOrEmpty(ssid) ? Option<string>.None : ssid;
            ProfileName = profileName;
            Bssid = bssid;
            SecurityType = securityType;
            DeviceIp = deviceIp;
            DefaultGateway = defaultGateway;
            DnsServers = dnsServers ?? Array.Empty<IPAddress>();
        }

        public Option<string> Ssid { get; }
        public string ProfileName { get; }

        /// <summary>
        /// May read as all zeroes until Windows Location Services is enabled.
        /// </summary>
        public string Bssid { get; }
        public WiFiSecurityType SecurityType { get; }
        public IPAddress DeviceIp { get; }
        public IPAddress DefaultGateway { get; }
        public IReadOnlyList<IPAddress> DnsServers { get; }
    }
}
