using System.Text.Json.Serialization;

namespace PrineVan
{
    /// <summary>
    /// An installed browser as the engine detected it.
    /// </summary>
    public record Browser
    {
        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        [JsonPropertyName("path")]
        public string Path { get; init; } = string.Empty;
    }
}
