/*
 * Holds one download's scan result as read-only values set once by the constructor. Its only logic
 * is the mapping of each argument to a property of the same name.
 */
using System;

namespace CalsaTra.Domain.ThreatProtection.Models
{
    /// <summary>
    /// One scanned download with the scans of its files.
    /// </summary>
    public class DownloadInfo
    {
        public DownloadInfo(string id, DateTimeOffset scanEndedAt, string filename, string downloadOrigin, FileScanDetails[] fileScans)
        {
            Id = id;
            ScanEndedAt = scanEndedAt;
            Filename = filename;
            DownloadOrigin = downloadOrigin;
            FileScans = fileScans;
        }

        public string Id { get; }

        public DateTimeOffset ScanEndedAt { get; }

        public string Filename { get; }

        public string DownloadOrigin { get; }

        /// <summary>
        /// The array is stored as passed in, so the caller and this object share the same array.
        /// </summary>
        public FileScanDetails[] FileScans { get; }
    }
}
