/*
 * Converts HTTP headers into a name-to-value dictionary for logging. Values of the listed
 * two-factor token headers, matched case-insensitively, are replaced by RedactedMarker. Multiple
 * values of any other header are joined with ", ", for example "a, b".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace CalsaTra.Common.Infra.Log
{
    public static class SensitiveHeaderRedactor
    {
        public const string RedactedMarker = "[REDACTED]";

        private static readonly HashSet<string> SensitiveHeaderNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "X-2Fa-Token",
            "X-2Fa-Setup-Token"
        };

        public static Dictionary<string, string> Redact(HttpHeaders headers)
        {
            return headers.ToDictionary(
                kvp => kvp.Key,
                kvp => SensitiveHeaderNames.Contains(kvp.Key)
                    ? RedactedMarker
                    : string.Join(", ", kvp.Value));
        }
    }
}
