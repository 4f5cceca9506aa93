namespace PrineVan;

/// <summary>
/// Represents the structure of hourly statistics for a file protection system.
/// </summary>
public record struct FileProtectionHourlyStats(ulong TimestampNs, uint Count);
