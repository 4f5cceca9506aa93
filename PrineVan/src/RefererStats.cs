/*
 * Immutable records that System.Text.Json maps to and from snake_case JSON keys through their
 * JsonPropertyName attributes. RefererStatsData holds a string-keyed map of RefererUrlInfo entries
 * plus a RefererInfo.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PrineVan
{
    /// <summary>
    /// Both arrays start empty, so a payload without either category key gives an empty array, not
    /// null.
    /// </summary>
    public record RefererUrlInfo
    {
        // detected categories
        [JsonPropertyName("detected_categories")]
        public int[] DetectedCategories {get; init;} = [];
        // disabled categories
        [JsonPropertyName("disabled_categories")]
        public int[] DisabledCategories {get; init;} = [];
        // url id
        [JsonPropertyName("url_id")]
        public int UrlId {get; init;}
        // filter state
        [JsonPropertyName("filter_state")]
        public int FilterState {get; init;}
        // timestamp
        [JsonPropertyName("timestamp")]
        public long Timestamp {get; init;}
    };

    public record RefererStatsData
    {
        /// <summary>
        /// Starts as an empty dictionary, so a payload without "urls" still gives a non-null map.
        /// </summary>
        [JsonPropertyName("urls")]
        public Dictionary<string, RefererUrlInfo> Urls { get; init; } = new();

        [JsonPropertyName("referer")]
        public RefererInfo Referer { get; init; } = new();
    };

    public record RefererUpdateInfo
    {
        /// <summary>
        /// Defaults to string.Empty, so it is not null when "value" is absent.
        /// </summary>
        [JsonPropertyName("value")]
        public string Value { get; init; } = string.Empty;

        [JsonPropertyName("id")]
        public int Id { get; init; }

        [JsonPropertyName("detected_count")]
        public int DetectedCount { get; init; }

        [JsonPropertyName("last_updated")]
        public long LastUpdated { get; init; }
    };

    public record StatsDetectedAndAllowed
    {
        [JsonPropertyName("detected")]
        public int Detected { get; init; }
        [JsonPropertyName("allowed")]
        public int Allowed { get; init; }
    }
}
