/*
 * Tracks Threat Protection scan results until they are reported. Init loads unreported malware
 * events and daily statistics from the repository, deletes stored events that have no malicious
 * scan, and then subscribes to FileScanned. From then on, each scan updates that day's counters,
 * and a malicious scan also stores a malware event and raises MalwareFound. Callers read the
 * unreported items and then mark them reported: malware events are deleted, and each day's
 * LastReportedEventId is advanced. The in-memory daily cache is read and changed only by jobs on
 * _dailyReportCacheUpdates, while malware events are guarded by a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Repository;
using CalsaTra.Domain.ThreatProtection;
using static CalsaTra.Domain.ThreatProtection.ThreatProtectDailyStatisticsReporting;
using static CalsaTra.Domain.ThreatProtection.ThreatProtectMalwareEventsReporting;
using CalsaTra.Service.Domain.ThreatProtection.Models;
using DalnoTro.Utils;
using CalsaTraFileScanDetails = CalsaTra.Domain.ThreatProtection.Models.FileScanDetails;
using CalsaTraDownloadInfo = CalsaTra.Domain.ThreatProtection.Models.DownloadInfo;
using CalsaTraDailyStatistics = CalsaTra.Domain.ThreatProtection.Models.DailyStatistics;

namespace CalsaTra.Service.Domain.ThreatProtection
{
    public class ThreatProtectReporting : IInitAsync,
        IThreatProtectDailyStatisticsFetchingAdapter,
        IThreatProtectMalwareEventsFetchingAdapter,
        IThreatProtectMalwareFoundEventRaiser
    {
        public interface IThreatProtectAdapter
        {
            event EventHandler<(DownloadInfo info, bool isMalware)> FileScanned;
        }

        private readonly IMultiRowRepository _repository;
        private readonly ThreatProtectReporting.IThreatProtectAdapter _threatProtectAdapter;
        /// <summary>
        /// Guards _unreportedMalwareEvents, which both scan events and callers touch.
        /// </summary>
        private readonly object _unreportedMalwareEventsLock = new object();
        private readonly BlockingTaskRunQueue<DailyStatistics[]> _dailyReportCacheUpdates = new BlockingTaskRunQueue<DailyStatistics[]>();

        private Dictionary<string, DownloadInfo> _unreportedMalwareEvents;
        private Dictionary<DateTimeOffset, DailyStatistics> _unreportedDailyStatistics;
        /// <summary>
        /// Non-null only while Init is loading. EnsureInitFinished waits on it, so calls that
        /// arrive mid-load block instead of seeing null caches.
        /// </summary>
        private TaskCompletionSource<bool> _initFinished;

        public ThreatProtectReporting(
            IMultiRowRepository repository,
            ThreatProtectReporting.IThreatProtectAdapter threatProtectAdapter)
        {
            _repository = repository;
            _threatProtectAdapter = threatProtectAdapter;
        }

        public event EventHandler<CalsaTraDownloadInfo> MalwareFound;

        public bool InitMustBeAwaitedBeforeAppStart => false;

        public async Task Init()
        {
            // Either field being set means Init already started, so a second call throws.
            if (_initFinished != null || _unreportedMalwareEvents != null)
            {
                throw new InvalidOperationException("Init should be run only once.");
            }

            _initFinished = new TaskCompletionSource<bool>();

            try
            {
                _unreportedMalwareEvents = await _repository.Get<string, DownloadInfo>();
                // Only days whose reported id differs from their last counted id are loaded. A day
                // where both ids are equal has nothing new and stays out of the cache.
                _unreportedDailyStatistics = await _repository
                    .Get<DateTimeOffset, DailyStatistics>(s => s.LastReportedEventId != s.LastUpdatedFromEventId);
            }
            finally
            {
                // It is signalled in finally so that waiters wake even if loading throws. They
                // then find a null cache and throw from EnsureInitFinished.
                _initFinished.SetResult(true);
                _initFinished = null;
            }

            // Stored events with no malicious file scan are removed from both the repository and
            // the cache.
            MarkAsReportedMalwareEvents(_unreportedMalwareEvents
                .Where(me => !me.Value.FileScans
                    .Any(fs => fs.IsMalware))
                .Select(me => me.Key)
                .ToArray());

            // The subscription comes last, so scans raised before this point are not counted.
            _threatProtectAdapter.FileScanned += OnFileScanned;
        }

        public Task<Dictionary<string, CalsaTraDownloadInfo>> GetUnreportedMalwareEvents()
        {
            EnsureInitFinished();

            lock (_unreportedMalwareEventsLock)
            {
                // Mapping runs under the lock, so no event handler can change the dictionary while
                // it is enumerated. The caller gets new objects.
                return Task.FromResult(Map(_unreportedMalwareEvents));
            }
        }

        public Task MarkAsReportedMalwareEvents(IEnumerable<string> malwareEventIds)
        {
            return SyncTask.Run(() =>
            {
                EnsureInitFinished();
                // Repository rows are deleted first, then the same ids are removed from the cache.
                // Ids that are absent from the cache are skipped, since Remove just returns false.
                _repository.Delete<string, DownloadInfo>(malwareEventIds.ToArray());

                lock (_unreportedMalwareEventsLock)
                {
                    malwareEventIds.Apply(id => _unreportedMalwareEvents.Remove(id));
                }
            });
        }

        public Task<Dictionary<DateTimeOffset, CalsaTraDailyStatistics>> GetUnreportedDailyStatistics()
        {
            EnsureInitFinished();

            // The snapshot is taken by a job on the same queue that applies cache updates. The
            // calling thread blocks on the semaphore until that job releases it.
            var semaphore = new SemaphoreSlim(0);
            var copy = new Dictionary<DateTimeOffset, DailyStatistics>();

            _dailyReportCacheUpdates.Enqueue(
                HandleDailyCopy,
                null);

            semaphore.Wait();
            return Task.FromResult(Map(copy));

            void HandleDailyCopy(DailyStatistics[] _)
            {
                // Only the dictionary is copied here. The DailyStatistics objects are shared until
                // Map converts them.
                copy = _unreportedDailyStatistics
                    .ToDictionary(
                        kvp => kvp.Key,
                        kvp => kvp.Value);
                semaphore.Release();
            }
        }

        public async Task MarkAsReportedDailyStatistics(Dictionary<DateTimeOffset, string> reportedItems)
        {
            EnsureInitFinished();

            var days = reportedItems.Keys;

            // Only rows whose Id is among the reported days are changed, and each one gets the
            // event id the caller reported for it. The changed rows go to UpdateCache. Example:
            // reported E7 with last update E7 drops the day from the cache, but a scan that
            // arrived meanwhile (last update E8) keeps it there.
            await _repository.Modify<DateTimeOffset, DailyStatistics>(
                s => days.Contains(s.Id),
                items =>
                {
                    items.Apply(kvp =>
                    {
                        kvp.Value.LastReportedEventId = reportedItems[kvp.Key];
                    });

                    var updatedDailyReports = items.Values.ToArray();
                    _dailyReportCacheUpdates.Enqueue(
                        UpdateCache,
                        updatedDailyReports);

                    return updatedDailyReports;
                });
        }

        private void OnFileScanned(object _, (DownloadInfo info, bool isMalware) e)
        {
            // A malicious scan is stored as an event first; every scan, clean or not, is then
            // counted in the daily report.
            if (e.isMalware)
            {
                HandleMalwareFoundEvent(e.info);
            }

            AddOrUpdateDailyReport(e.info, e.isMalware);
        }

        private void HandleMalwareFoundEvent(DownloadInfo e)
        {
            // The shallow copy lets the stored event keep only its malicious scans without
            // changing the incoming array. For example, 3 scans with 1 malicious store just that
            // 1. All other fields stay shared.
            var malwareEvent = e.ShallowCopy();
            malwareEvent.FileScans = malwareEvent.FileScans.Where(x => x.IsMalware).ToArray();

            lock (_unreportedMalwareEventsLock)
            {
                // An event with an id already present replaces the earlier entry.
                _unreportedMalwareEvents[malwareEvent.Id] = malwareEvent;
            }

            _repository.Overwrite<string, DownloadInfo>(new[] { malwareEvent });
            MalwareFound?.Invoke(this, Map(malwareEvent));
        }

        private async void AddOrUpdateDailyReport(DownloadInfo e, bool isMalware)
        {
            // The key is the UTC calendar day when the scan ended, with zero offset. For example,
            // 23:30 at UTC-2 becomes 01:30 UTC and counts toward the next day.
            var date = e.ScanEndedAt.UtcDateTime.Date;

            await _repository.Modify<DateTimeOffset, DailyStatistics>(
                date,
                report =>
                {
                    // A day with no stored row starts a fresh report with zero counters.
                    if (report == null)
                    {
                        report = new DailyStatistics { Id = date };
                    }

                    // Recording this event id makes the day unreported again, until a later
                    // MarkAsReportedDailyStatistics reports this id.
                    report.LastUpdatedFromEventId = e.Id;

                    // Each scan adds one download, and one malware download when malicious. Each
                    // file scan adds 1 to its status count, so two files with the same status add
                    // 2.
                    report.Downloads++;
                    report.MalwareDownloads += isMalware ? 1u : 0u;
                    foreach (var fileScan in e.FileScans)
                    {
                        report.ScanStatusCounts[fileScan.StatusString] = report.ScanStatusCounts
                            .TryGetValue(fileScan.StatusString, out var currentStatusCount)
                            ? currentStatusCount + 1
                            : 1;
                    }

                    // The changed report also reaches the in-memory cache, through the queue.
                    _dailyReportCacheUpdates.Enqueue(
                        UpdateCache,
                        new[] { report });

                    return report;
                });
        }

        private void UpdateCache(DailyStatistics[] reports)
        {
            foreach (var report in reports)
            {
                // Equal ids mean every counted event has been reported, so the day leaves the
                // cache. Otherwise it is added or replaced.
                if (report.LastReportedEventId == report.LastUpdatedFromEventId)
                {
                    _unreportedDailyStatistics.Remove(report.Id);
                    continue;
                }

                _unreportedDailyStatistics[report.Id] = report;
            }
        }

        private void EnsureInitFinished()
        {
            // This waits only while Init is loading. The null checks then reject calls made before
            // Init and after a failed Init.
            _initFinished?.Task.Wait();
            if (_unreportedDailyStatistics == null || _unreportedMalwareEvents == null)
            {
                throw new InvalidOperationException("Init should be called first.");
            }
        }

        private Dictionary<DateTimeOffset, CalsaTraDailyStatistics> Map(Dictionary<DateTimeOffset, DailyStatistics> source) => source
            .ToDictionary(
                kvp => kvp.Key,
                kvp => Map(kvp.Value));

        /// <summary>
        /// LastReportedEventId is not passed to the domain model.
        /// </summary>
        private CalsaTraDailyStatistics Map(DailyStatistics ds)
            => new CalsaTraDailyStatistics(
                ds.Id,
                ds.ScanStatusCounts,
                ds.Downloads,
                ds.MalwareDownloads,
                ds.LastUpdatedFromEventId);

        private Dictionary<string, CalsaTraDownloadInfo> Map(Dictionary<string, DownloadInfo> source) => source
            .ToDictionary(
                kvp => kvp.Key,
                kvp => Map(kvp.Value));

        private CalsaTraDownloadInfo Map(DownloadInfo di)
            => new CalsaTraDownloadInfo(
                di.Id,
                di.ScanEndedAt,
                di.Filename,
                di.DownloadOrigin,
                di.FileScans.Select(fs => Map(fs)).ToArray());

        /// <summary>
        /// IsMalware and StatusString are not passed to the domain model.
        /// </summary>
        private CalsaTraFileScanDetails Map(FileScanDetails fsd)
            => new CalsaTraFileScanDetails(
                fsd.Error,
                fsd.Filename,
                fsd.FileSize,
                fsd.ScanDuration,
                fsd.MalwareName);
    }
}
