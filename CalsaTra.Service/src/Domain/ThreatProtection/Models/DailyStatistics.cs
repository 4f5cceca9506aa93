/*
 * Per-day stored counters of scanned downloads. A day counts as unreported while
 * LastReportedEventId differs from LastUpdatedFromEventId.
 */
using System;
using System.Collections.Generic;
using CalsaTra.Common.Domain.Repository;

namespace CalsaTra.Service.Domain.ThreatProtection.Models
{
    public class DailyStatistics : IId<DateTimeOffset>
    {
        public DateTimeOffset Id { get; set; }

        public Dictionary<string, uint> ScanStatusCounts { get; set; } = new Dictionary<string, uint>();

        public uint Downloads { get; set; }

        public uint MalwareDownloads { get; set; }

        public string LastReportedEventId { get; set; }

        public string LastUpdatedFromEventId { get; set; }
    }
}
