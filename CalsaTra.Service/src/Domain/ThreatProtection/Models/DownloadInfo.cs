/*
 * Stored record of one scanned download, keyed by event id. ShallowCopy lets a caller replace
 * FileScans without changing the original's array.
 */
using System;
using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Service.Domain.ThreatProtection.Models
{
    public class DownloadInfo : IId<string>
    {
        public string Id { get; set; }

        public DateTimeOffset ScanEndedAt { get; set; }

        public string Filename { get; set; }

        public string DownloadOrigin { get; set; }

        public FileScanDetails[] FileScans { get; set; }

        public DownloadInfo ShallowCopy()
        {
            return (DownloadInfo)MemberwiseClone();
        }
    }
}
