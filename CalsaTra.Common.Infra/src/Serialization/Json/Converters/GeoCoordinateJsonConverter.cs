/*
 * Converts a GeoCoordinate to and from a JSON object with Longitude and Latitude members, going
 * through a small record.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using DalnoTro.Utils;

namespace CalsaTra.Common.Infra.Serialization.Json.Converters
{
    public class GeoCoordinateJsonConverter : JsonConverter<GeoCoordinate>
    {
        internal record GeoCoordinateDto(double Longitude, double Latitude);
        
        public override GeoCoordinate Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var dto = JsonSerializer.Deserialize<GeoCoordinateDto>(ref reader, options);
            // Create takes latitude first, so the order is swapped relative to the record, and
            // .Value relies on Create returning a value.
            return GeoCoordinate.Create(dto.Latitude, dto.Longitude)!.Value;
        }

        public override void Write(Utf8JsonWriter writer, GeoCoordinate value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, new GeoCoordinateDto(value.Longitude, value.Latitude));
    }
}
