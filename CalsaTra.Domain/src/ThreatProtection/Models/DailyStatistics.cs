using System;
using System.Collections.Generic;

namespace CalsaTra.Domain.ThreatProtection.Models
{
    /// <summary>
    /// Scan counts of one UTC day; RecordVersion names the state of the day that is being
    /// reported.
    /// </summary>
    public class DailyStatistics
    {
        public DailyStatistics(DateTimeOffset dateOnlyUtc, Dictionary<string, uint> scanStatusCounts, uint downloads, uint malwareDownloads, string recordVersion)
        {
            DateOnlyUtc = dateOnlyUtc;
            ScanStatusCounts = scanStatusCounts;
            Downloads = downloads;
            MalwareDownloads = malwareDownloads;
            RecordVersion = recordVersion;
        }

        public DateTimeOffset DateOnlyUtc { get; }

        public Dictionary<string, uint> ScanStatusCounts { get; }

        public uint Downloads { get; }

        public uint MalwareDownloads { get; }

        public string RecordVersion { get; }
    }
}
