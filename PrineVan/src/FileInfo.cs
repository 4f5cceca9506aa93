/*
 * Builds an immutable managed copy of a native file record: each pointer-and-length pair is read
 * as a UTF-8 string, and the native timestamp becomes a UTC DateTime.
 */
using System;
using System.Runtime.InteropServices;

namespace PrineVan;

public readonly record struct FileInfo
{
    public Guid Uuid { get; init; }  
    public string FilePath { get; init; } = string.Empty;
    public string WhereFrom { get; init; } = string.Empty;
    public DateTime DetectionTime { get; init; }

    public FileInfo(in FileInfoPtr ptr)
    {
        var uuid = ptr.UuidPtr.GetUtf8String(ptr.UuidSize);
        // A null UUID string gives Guid.Empty, while text that is not a valid GUID makes
        // Guid.Parse throw.
        this.Uuid = uuid != null ? Guid.Parse(uuid) : Guid.Empty;
        this.FilePath = ptr.FileNamePtr.GetUtf8String(ptr.FileNameSize) ?? string.Empty;
        this.WhereFrom = ptr.WhereFromPtr.GetUtf8String(ptr.WhereFromSize) ?? string.Empty;
        var datetimeOffset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Dividing by 100 turns nanoseconds into 100 ns ticks, so 1,500,000,000 gives 15,000,000
        // ticks, which is 1.5 s after the Unix epoch.
        this.DetectionTime = datetimeOffset.AddTicks((long)(ptr.DetectionTime / 100));
    }
}
