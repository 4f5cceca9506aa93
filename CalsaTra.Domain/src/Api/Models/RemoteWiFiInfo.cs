/*
 * Describes a trusted Wi-Fi network by its SSID plus optional BSSIDs, security type, gateway,
 * device address range and DNS servers. Two entries are equal only when all of these match.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// A trusted Wi-Fi network entry; every criterion except the SSID is optional and, when
    /// absent, places no restriction.
    /// </summary>
    public class RemoteWiFiInfo
    {
        public string Ssid { get; set; }
        public Option<List<string>> Bssid { get; set; }
        /// <summary>
        /// Null means any security type, as ToString shows.
        /// </summary>
        public WiFiSecurityType? SecurityType { get; set; }
        public Option<IPAddress> DefaultGatewayIp { get; set; }
        public Option<IpRange> DeviceIpRange { get; set; }
        public Option<List<IPAddress>> DnsServers { get; set; }

        public override bool Equals(object obj)
        {
            // Options are read through IfNull(null) before comparing. BSSID and DNS lists compare
            // in order, so the same items listed differently make the entries unequal. The range
            // and the gateway use their own Equals.
            return obj is RemoteWiFiInfo other &&
                   Ssid == other.Ssid &&
                   Bssid.IfNull(null).SequenceEqualsNullProof(other.Bssid.IfNull(null)) &&
                   SecurityType == other.SecurityType &&
                   Equals(DefaultGatewayIp.IfNull(null), other.DefaultGatewayIp.IfNull(null)) &&
                   Equals(DeviceIpRange.IfNull(null), other.DeviceIpRange.IfNull(null)) &&
                   DnsServers.IfNull(null).SequenceEqualsNullProof(other.DnsServers.IfNull(null));
        }

        public override int GetHashCode()
        {
            // Hashes only SSID and security type, which equal entries always share.
            return HashCode.Combine(Ssid, SecurityType);
        }

        public override string ToString()
        {
            // For example, SSID Office with a null security type prints "Office (security: any)".
            return $"{Ssid} (security: {SecurityType?.ToString() ?? "any"})";
        }
    }
}
