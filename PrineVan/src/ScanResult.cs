using System.Text.Json.Serialization;

namespace PrineVan
{
    /// <summary>
    /// One entry of the JSON list the engine passes with a detection and at the end of a scan.
    /// </summary>
    public record ScanResult
    {
        [JsonPropertyName("status")]
        public ScanStatus Status { get; init; }

        [JsonPropertyName("file_name")]
        public string FileName { get; init; } = string.Empty;

        [JsonPropertyName("file_size")]
        public ulong FileSize { get; init; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        [JsonPropertyName("scan_duration")]
        public uint ScanDuration { get; init; }

        [JsonPropertyName("details")]
        public ScanResultDetails Details { get; init; } = new();
    }

    public record ScanResultDetails
    {
        [JsonPropertyName("user_message_id")]
        public int UserMessageId { get; init; }

        /// <summary>
        /// The detection name for malware, otherwise empty.
        /// </summary>
        [JsonPropertyName("user_message")]
        public string UserMessage { get; init; } = string.Empty;
    }
}
