/*
 * Extracts the SSIDs that a Windows WLAN profile XML declares. Every SSID element directly under
 * an SSIDConfig element is read: the hex child takes priority and is decoded as strict UTF-8,
 * otherwise the name child is used. GetSsids returns all distinct SSIDs, or an empty list when the
 * XML is blank or unparsable, or when any SSID element cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CalsaTra.Infrastructure.Repository.Migrations.Helpers
{
    public static class WiFiProfileXmlParser
    {
        public static IReadOnlyList<string> GetSsids(string profileXml)
        {
            if (string.IsNullOrWhiteSpace(profileXml))
            {
                return Array.Empty<string>();
            }

            var ssidElements = ParseSsidElements(profileXml);
            var ssids = ssidElements.Select(ReadSsid).ToList();

            // All-or-nothing: a single unreadable SSID empties the result, so partial lists are
            // never returned.
            if (ssids.Count == 0 || ssids.Any(string.IsNullOrEmpty))
            {
                return new List<string>();
            }

            // Ordinal Distinct, applied after FormC normalisation, merges entries that differ only
            // in Unicode composition.
            return ssids.Distinct(StringComparer.Ordinal).ToList();
        }

        private static IReadOnlyList<XElement> ParseSsidElements(string profileXml)
        {
            try
            {
                // Matching on LocalName ignores XML namespaces, and SSIDConfig can sit at any
                // depth.
                return XDocument.Parse(profileXml)
                    .Descendants()
                    .Where(e => e.Name.LocalName == "SSIDConfig")
                    .Elements()
                    .Where(e => e.Name.LocalName == "SSID")
                    .ToList();
            }
            catch (Exception)
            {
                // Any parse failure is treated the same as a profile with no SSIDs.
                return Array.Empty<XElement>();
            }
        }

        private static string ReadSsid(XElement ssidElement)
        {
            var hexValue = GetChildValue(ssidElement, "hex");
            // When hex is present but invalid, the result is null with no fallback to name, which
            // empties the whole GetSsids result.
            var ssid = hexValue != null ? DecodeHex(hexValue) : GetChildValue(ssidElement, "name");
            // Trailing NUL characters are trimmed, and FormC gives composed and decomposed
            // spellings the same string.
            return string.IsNullOrEmpty(ssid) ? ssid : ssid.TrimEnd('\0').Normalize(NormalizationForm.FormC);
        }

        private static string GetChildValue(XElement parent, string localName)
        {
            var value = parent.Elements()
                .FirstOrDefault(e => e.Name.LocalName == localName)
                ?.Value;

            // An empty element text counts as absent, which lets ReadSsid fall through to the name
            // element.
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string DecodeHex(string hex)
        {
            // Odd lengths are rejected, so "414" yields null while "4142" can decode.
            if (hex == null || hex.Length == 0 || hex.Length % 2 != 0)
            {
                return null;
            }

            var bytes = new byte[hex.Length / 2];
            for (var index = 0; index < bytes.Length; index++)
            {
                // Each pair of hex digits becomes one byte; for example, "4142" gives 0x41 and
                // 0x42, which is "AB". A non-hex pair aborts with null.
                if (!byte.TryParse(hex.Substring(index * 2, 2), NumberStyles.HexNumber,
                        CultureInfo.InvariantCulture, out bytes[index]))
                {
                    return null;
                }
            }

            try
            {
                // Strict decoding throws on invalid UTF-8; that exception derives from
                // ArgumentException, so it is caught here.
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
