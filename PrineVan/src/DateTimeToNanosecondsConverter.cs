using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrineVan
{
    /// <summary>
    /// Reads and writes a DateTime as nanoseconds since the Unix epoch (UTC); a tick is 100 ns.
    /// </summary>
    public class DateTimeToNanosecondsConverter : JsonConverter<DateTime>
    {
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToNanoseconds(DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - UnixEpoch).Ticks * 100;
        }

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return UnixEpoch.AddTicks(reader.GetInt64() / 100);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(ToNanoseconds(value));
        }
    }
}
