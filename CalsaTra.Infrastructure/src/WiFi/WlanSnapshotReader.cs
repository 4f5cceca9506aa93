/*
 * Reads the first connected wireless interface through the SimpleWifi WLAN client into a
 * WiFiNetwork with SSID, profile name, BSSID, normalized security type and IPv4 details. It
 * returns null when nothing is connected or the read fails. IP details are read in a separate try,
 * so a failure there still reports the network without them.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.WiFi;
using CalsaTra.Infrastructure.Network;
using SimpleWifi.Win32;
using SimpleWifi.Win32.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace CalsaTra.Infrastructure.WiFi
{
    public class WlanSnapshotReader : IWifiSnapshotReader
    {
        // SSIDs are raw bytes. Decoding with throwOnInvalidBytes: true makes
        // non-UTF-8 SSIDs detectable instead of turning invalid bytes into U+FFFD.
        private static readonly Encoding StrictUtf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        private readonly ILog _log;

        public WlanSnapshotReader(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Only the first interface in Connected state is reported, and any further connected
        /// interfaces are ignored.
        /// </summary>
        public WiFiNetwork? Read()
        {
            try
            {
                var interfaces = new WlanClient().Interfaces;
                if (interfaces == null)
                {
                    return null;
                }

                foreach (var wlanInterface in interfaces)
                {
                    if (wlanInterface.InterfaceState == WlanInterfaceState.Connected)
                    {
                        var connectionAttributes = wlanInterface.CurrentConnection;

                        var ssid = ReadSsid(connectionAttributes.wlanAssociationAttributes.dot11Ssid);
                        var bssid = ReadBssid(connectionAttributes.wlanAssociationAttributes);
                        var securityType = SecurityTypeNormalizer.Normalize(
                            connectionAttributes.wlanSecurityAttributes.dot11AuthAlgorithm,
                            connectionAttributes.wlanSecurityAttributes.dot11CipherAlgorithm);

                        // Logs the raw numeric algorithm values so that unrecognized combinations
                        // can be identified.
                        if (securityType == WiFiSecurityType.Undefined)
                        {
                            var authAlgorithm = connectionAttributes.wlanSecurityAttributes.dot11AuthAlgorithm;
                            var cipherAlgorithm = connectionAttributes.wlanSecurityAttributes.dot11CipherAlgorithm;
                            _log.Warn($"Could not determine the Wi-Fi security type: dot11 auth algorithm {(int)authAlgorithm}, cipher algorithm {(int)cipherAlgorithm}");
                        }

                        // These defaults are used when the interface or its IP properties are
                        // missing or throw.
                        IPAddress? deviceIp = null;
                        IPAddress? gateway = null;
                        var dnsServers = new List<IPAddress>();
                        try
                        {
                            var networkInterface = wlanInterface.NetworkInterface;
                            var ipProperties = networkInterface?.GetIPProperties();

                            // Only IPv4 (InterNetwork) addresses are kept: the first unicast
                            // address, the first gateway and every IPv4 DNS server in order. With
                            // only IPv6 addresses present, these stay null or empty.
                            deviceIp = ipProperties?.UnicastAddresses
                                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
                            gateway = ipProperties?.GatewayAddresses
                                .FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
                            // The fallback list covers a null NetworkInterface, where ipProperties
                            // is null.
                            dnsServers = ipProperties?.DnsAddresses
                                             .Where(d => d.AddressFamily == AddressFamily.InterNetwork)
                                             .ToList() ?? new List<IPAddress>();
                        }
                        catch (Exception exception)
                        {
                            _log.Warn("Could not read IP properties of the connected WiFi network, reporting it without IP details", exception);
                        }

                        return new WiFiNetwork(ssid, connectionAttributes.profileName, bssid, securityType, deviceIp, gateway, dnsServers);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the WLAN query yields null, which WiFiMonitoring treats the same
                // as no connection.
                _log.Warn("Exception while trying to get WiFi snapshot", e);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string for a missing buffer or for bytes that are not valid UTF-8,
        /// logging the latter case.
        /// </summary>
        private string ReadSsid(Dot11Ssid dot11Ssid)
        {
            var ssidBytes = dot11Ssid.SSID;
            if (ssidBytes == null)
            {
                return string.Empty;
            }

            // SSIDLength is clamped to the buffer size, so a declared 40 with a 32-byte buffer
            // reads 32 bytes.
            var length = (int)Math.Min(dot11Ssid.SSIDLength, ssidBytes.Length);
            try
            {
                // Trailing NUL characters are trimmed and the text is normalized to form C, so
                // composed and decomposed spellings of the same name compare equal.
                return StrictUtf8.GetString(ssidBytes, 0, length).TrimEnd('\0').Normalize(NormalizationForm.FormC);
            }
            catch (DecoderFallbackException)
            {
                _log.Warn($"SSID of the connected network is not valid UTF-8 ({length} bytes), it cannot be matched against trusted network entries");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when no BSSID is present, and otherwise passes the value's string form to
        /// MacAddress.Normalize.
        /// </summary>
        private static string? ReadBssid(WlanAssociationAttributes associationAttributes)
        {
            return associationAttributes.dot11Bssid != null
                ? MacAddress.Normalize(associationAttributes.Dot11Bssid.ToString())
                : null;
        }
    }
}
