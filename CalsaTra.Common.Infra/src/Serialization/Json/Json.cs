/*
 * Provides one shared JsonSerializerOptions instance that registers the IP address, geo coordinate
 * and Option converters for callers to reuse.
 */
using System.Text.Json;
using CalsaTra.Common.Infra.Serialization.Json.Converters;

namespace CalsaTra.Common.Infra.Serialization.Json
{
    public static class Json
    {
        // Default options
        public static JsonSerializerOptions Options { get; } = new JsonSerializerOptions
        {
            Converters =
            {
                new IpAddressJsonConverter(),
                new GeoCoordinateJsonConverter(),
                new OptionJsonConverterFactory()
            },
        };
    }
}
