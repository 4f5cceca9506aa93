using System;
using System.Text.Json.Serialization;

namespace PrineVan
{
    /// <summary>
    /// One scanned file in the engine's history.
    /// </summary>
    public record FileProtectionScanEntry
    {
        [JsonPropertyName("uuid")]
        public Guid Uuid { get; init; } = Guid.Empty;

        [JsonPropertyName("file_path")]
        public string FilePath { get; init; } = string.Empty;

        [JsonPropertyName("where_from")]
        public string WhereFrom { get; init; } = string.Empty;

        [JsonPropertyName("status")]
        public ScanStatus Status { get; init; }

        [JsonPropertyName("timestamp_ns")]
        [JsonConverter(typeof(DateTimeToNanosecondsConverter))]
        public DateTime Timestamp { get; init; } = DateTimeToNanosecondsConverter.UnixEpoch;
    }

    /// <summary>
    /// Selects history entries by scan status; Any selects them all.
    /// </summary>
    public record FileProtectionScanEntryFilter
    {
        [JsonPropertyName("status")]
        public ScanStatus Status { get; init; } = ScanStatus.Any;
    }
}
