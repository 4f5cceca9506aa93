/*
 * Shape of the JSON returned by the native history query: a status, one page of scan entries, and
 * the total record and page counts. If "data" is absent, ScanEntries stays an empty list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PrineVan
{
    public record FileProtectionQueryResult
    {
        [JsonPropertyName("result")]
        public Result Result { get; init; }

        [JsonPropertyName("data")]
        public List<FileProtectionScanEntry> ScanEntries { get; init; } = new List<FileProtectionScanEntry>();

        [JsonPropertyName("records_count")]
        public long RecordsCount { get; init; }

        [JsonPropertyName("pages_count")]
        public long PagesCount { get; init; }
    }
}
