/*
 * Converts IPAddress values to and from JSON strings. A JSON null is turned into null by
 * System.Text.Json without calling this converter.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaTra.Common.Infra.Serialization.Json.Converters
{
    /// <summary>
    /// Writes an IP address as its text form.
    /// </summary>
    public class IpAddressJsonConverter : JsonConverter<IPAddress>
    {
        /// <summary>
        /// Malformed text makes IPAddress.Parse throw FormatException.
        /// </summary>
        public override IPAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            IPAddress.Parse(reader.GetString()!);

        /// <summary>
        /// Writes the dotted form for IPv4 and the compressed form for IPv6.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString());
    }
}
