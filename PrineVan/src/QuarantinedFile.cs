/*
 * Models the JSON listing of quarantined files. Each entry holds a UUID, the quarantined and
 * original names, a state and a nanosecond timestamp, and the whole list comes wrapped together
 * with the native status.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PrineVan
{
    public record QuarantinedFile
    {
        [JsonPropertyName("uuid")]
        public Guid UUID { get; init; } = Guid.Empty;
        [JsonPropertyName("quarantined")]
        public string QuarantinedFileName { get; init; } = string.Empty;
        [JsonPropertyName("original")]
        public string OriginalFileName { get; init; } = string.Empty;
        [JsonPropertyName("state")]
        public QuarantinedFileState State { get; init; }
        /// <summary>
        /// The converter reads nanoseconds into a DateTime. If the field is absent, the value stays
        /// at the converter's UnixEpoch.
        /// </summary>
        [JsonPropertyName("timestamp_ns")]
        [JsonConverter(typeof(DateTimeToNanosecondsConverter))]
        public DateTime Timestamp { get; init; } = DateTimeToNanosecondsConverter.UnixEpoch;
    }

    /// <summary>
    /// ListQuarantinedFiles returns this object as parsed, without checking result, so callers have
    /// to inspect result themselves.
    /// </summary>
    public class QuarantinedFiles
    {
        [JsonPropertyName("result")]
        public Result result { get; set; }

        [JsonPropertyName("data")]
        public List<QuarantinedFile> data { get; set; } = new List<QuarantinedFile>();
    }
}
