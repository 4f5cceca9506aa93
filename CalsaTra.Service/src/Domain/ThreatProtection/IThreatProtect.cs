using CalsaTra.Service.Domain.ThreatProtection.Models;
using System;
using System.Collections.Generic;

namespace CalsaTra.Service.Domain.ThreatProtection
{
    public interface IThreatProtect
    {
        /// <summary>
        /// Turns protection back on with a token and the given configuration.
        /// </summary>
        void Reenable(string token, ThreatProtectConfig config);

        void Disable();

        /// <summary>
        /// Called when no listener remains connected.
        /// </summary>
        void NotifyLastListenerDisconnected();
    }

    public interface IThreatProtectReporting
    {
        event EventHandler<DownloadInfo> MalwareFound;

        /// <summary>
        /// Gets malware that was not yet reported.
        /// </summary>
        /// <returns>Malware Id, malware info</returns>
        Dictionary<string, DownloadInfo> GetUnreportedMalwareEvents();

        /// <summary>
        /// Takes the ids returned by GetUnreportedMalwareEvents once they have been reported, so
        /// those events are not returned again.
        /// </summary>
        void MarkAsReportedMalwareEvents(string[] malwareEventIds);

        /// <summary>
        /// Gets daily statistics that was not yet reported.
        /// </summary>
        /// <returns>DailyStatisticsId, daily statistics info</returns>
        Dictionary<DateTimeOffset, DailyStatistics> GetUnreportedDailyStatistics();

        /// <summary>
        /// Keys match those from GetUnreportedDailyStatistics, each mapped to the string sent with
        /// its report.
        /// </summary>
        void MarkAsReportedDailyStatistics(Dictionary<DateTimeOffset, string> reportedItems);
    }
}
