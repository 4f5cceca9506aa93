/*
 * Maps Option<T> to JSON, writing None as null and Some as the bare serialized value, and reading
 * null back as None.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using DalnoTro.Utils;

namespace CalsaTra.Common.Infra.Serialization.Json.Converters
{
    public class OptionJsonConverter<T> : JsonConverter<Option<T>>
    {
        internal record OptionDto(T Value, bool HasValue);
        
        public override Option<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null always yields None, so a Some holding null is written as null and read
            // back as None.
            if (reader.TokenType == JsonTokenType.Null) return Option<T>.None;
            
            var value = JsonSerializer.Deserialize<T>(ref reader, options);
            return Option<T>.Some(value);
        }

        public override void Write(Utf8JsonWriter writer, Option<T> value, JsonSerializerOptions options)
        {
            if (!value.HasValue)
            {
                writer.WriteNullValue();
                return;
            }

            // Passing options lets the other registered converters apply to the inner value.
            JsonSerializer.Serialize(writer, value.Value, options);
        }
    }
}
