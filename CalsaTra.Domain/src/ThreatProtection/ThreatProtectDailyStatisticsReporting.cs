/*
 * Reports the stored daily statistics to the threat-protection service on an hourly timer. A
 * config event with a base address starts the timer if it is not already running, and logout stops
 * it. Each tick fetches the days not yet reported, sends them, then marks each of those days with
 * its record version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.ThreatProtection.Models;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.ThreatProtection
{
    /// <summary>
    /// Once the configuration is known, sends the daily statistics not yet reported at once and
    /// then every hour, and marks each day reported with the record version that was sent.
    /// </summary>
    public class ThreatProtectDailyStatisticsReporting : IListen<ThreatProtectConfigChangedEvent>, IListen<UserLoggedOutEvent>
    {
        /// <summary>
        /// The 3,600,000 ms this gives fits in the int that Schedule takes.
        /// </summary>
        private static readonly TimeSpan ReportInterval = TimeSpan.FromHours(1);

        private readonly IThreatProtectDailyStatisticsReportingApi _reportingApi;
        private readonly IThreatProtectDailyStatisticsFetchingAdapter _fetchingAdapter;
        private readonly IPeriodicTimer _timer;
        private readonly ILog _log;
        private readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// Null means there is nowhere to report. The handlers write it outside the lock, and
        /// Report reads it once per run.
        /// </summary>
        private Uri _reportingBaseUri;

        public interface IThreatProtectDailyStatisticsReportingApi
        {
            Task ReportStatistics(IEnumerable<DailyStatistics> statistics, Uri tpReportingBaseUri,
                System.Threading.CancellationToken cancellationToken = default);
        }

        public interface IThreatProtectDailyStatisticsFetchingAdapter
        {
            Task<Dictionary<DateTimeOffset, DailyStatistics>> GetUnreportedDailyStatistics();

            Task MarkAsReportedDailyStatistics(Dictionary<DateTimeOffset, string> reportedItems);
        }

        public ThreatProtectDailyStatisticsReporting(
            IThreatProtectDailyStatisticsReportingApi reportingApi,
            IThreatProtectDailyStatisticsFetchingAdapter fetchingAdapter,
            IPeriodicTimer timer,
            ILog log)
        {
            _reportingApi = reportingApi;
            _fetchingAdapter = fetchingAdapter;
            _timer = timer;
            _log = log;
        }

        public Task Handle(ThreatProtectConfigChangedEvent e) => SyncTask.Run(() =>
        {
            _reportingBaseUri = e.Config?.TpBaseAddress;
            // A later config only replaces the address; a running timer is not rescheduled. A
            // config without an address leaves the timer running, and each tick then returns
            // early.
            if (_reportingBaseUri != null && !_timer.IsEnabled)
            {
                _timer.Schedule((int)ReportInterval.TotalMilliseconds, Report);
            }
        });

        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() =>
        {
            // Clearing the address also stops a tick already waiting for the lock from sending
            // anything.
            _reportingBaseUri = null;
            _timer.Stop();
        });

        private async Task Report()
        {
            // The lock keeps two runs from fetching and sending the same days at the same time.
            using (await _lock.LockAsync())
            {
                // The local copy keeps the address the same for the whole run, even if an event
                // changes the field.
                var reportingBaseUri = _reportingBaseUri;
                if (reportingBaseUri == null)
                {
                    return;
                }

                try
                {
                    var statistics = await _fetchingAdapter.GetUnreportedDailyStatistics();
                    // With no days to report, no request is sent and nothing is marked.
                    if (statistics.Count == 0)
                    {
                        return;
                    }

                    await _reportingApi.ReportStatistics(statistics.Values, reportingBaseUri);
                    // Marking happens only after the send succeeds. If the send throws, nothing is
                    // marked and the same days are fetched again on the next tick. Each day is
                    // keyed by its date and tagged with the version that was sent.
                    await _fetchingAdapter.MarkAsReportedDailyStatistics(
                        statistics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.RecordVersion));
                    _log.Info($"Reported daily statistics of {statistics.Count} days");
                }
                catch (Exception ex)
                {
                    _log.Warn("Could not report daily statistics, trying again at the next interval", ex);
                }
            }
        }
    }
}
