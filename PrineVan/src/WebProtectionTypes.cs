/*
 * Records that mirror the JSON replies of the native layer, mapping its snake_case keys through
 * JsonPropertyName. ManglerResult<T> is the envelope into which WebProtection parses each reply
 * before checking the error and returning Data.
 */
using System.Text.Json.Serialization;

namespace PrineVan;

/// <summary>
/// WebProtection throws for this error only when Message is non-empty.
/// </summary>
public record ManglerError
{
    [JsonPropertyName("code")]
    public int Code { get; init; }

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;
}

public record ManglerResult<T>
{
    [JsonPropertyName("data")]
    public T Data { get; init; }

    [JsonPropertyName("error")]
    public ManglerError? Error { get; init; }
}

/// <summary>
/// The JSON key "category" maps to Name. Enabled has a setter, so it can be changed after
/// deserialization.
/// </summary>
public record WebCategory
{
    [JsonPropertyName("id")]
    public uint Id { get; init; }

    [JsonPropertyName("category")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}

/// <summary>
/// The two category arrays default to empty rather than null when their keys are absent.
/// </summary>
public record RefererInfo
{
    [JsonPropertyName("referer")]
    public string Referer { get; init; } = string.Empty;

    [JsonPropertyName("detected_categories")]
    public int[] DetectedCategories { get; init; } = [];

    [JsonPropertyName("disabled_categories")]
    public int[] DisabledCategories { get; init; } = [];

    [JsonPropertyName("filter_state")]
    public int FilterState { get; init; }

    [JsonPropertyName("timestamp")]
    public long Timestamp { get; init; }
}
