using System.Text.Json;

namespace PrineVan
{
    /// <summary>
    /// JSON exchanged with the engine; the names come from each type's JsonPropertyName.
    /// </summary>
    internal static class Json
    {
        public static string Serialize<T>(T value)
        {
            return JsonSerializer.Serialize(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json);
        }
    }
}
