/*
 * Client for the threat-protection service over a duplex named-pipe channel. Commands are sent
 * through the base Invoke, so each is serialized and retried until the service answers. Contract
 * models are mapped to domain models, both for query results and for MalwareFound callbacks from
 * the service. Each time a new channel is built and its callback registered, ReconnectedToService
 * is raised, so subscribers can resynchronize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.ThreatProtection;
using CalsaTra.Domain.ThreatProtection.Models;
using CalsaTra.Domain.ThreatProtection.ThreatProtect;
using CalsaTra.Domain.ThreatProtection.ThreatProtectDailyStatisticsReporting;
using CalsaTra.Domain.ThreatProtection.ThreatProtectMalwareEventsReporting;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.ThreatProtection;
using ServiceChannel_SafeChannel = CalsaTra.Infrastructure.ServiceChannel.SafeChannel<CalsaTra.ServiceContracts.ThreatProtection.IThreatProtectService>;
using ServiceChannel_SharedDelayQueue = CalsaTra.Infrastructure.ServiceChannel.ServiceChannelBase.ISharedDelayQueue;

namespace CalsaTra.Infrastructure.ThreatProtection
{
    /// <summary>
    /// With UseSynchronizationContext off, WCF does not marshal callbacks to a captured
    /// synchronization context, such as a UI thread. MalwareFound handlers therefore run on a WCF
    /// worker thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class WcfThreatProtectAdapter :
        ServiceChannelWithCallback<IThreatProtectService>,
        IThreatProtectCallback,
        IThreatProtectMalwareFoundEventRaiser,
        IThreatProtectAdapter,
        IThreatProtectMalwareEventsFetchingAdapter,
        IThreatProtectDailyStatisticsFetchingAdapter
    {
        public event EventHandler<DownloadInfo> MalwareFound;
        public event EventHandler ReconnectedToService;

        public WcfThreatProtectAdapter(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            ServiceChannel_SharedDelayQueue sharedDelayQueue
        ) : base(events, log, channelFactory, "CalsaTra/ThreatProtectService", sharedDelayQueue) { }

        public Task Reenable(
            B2BSecureString token,
            Uri tpUrl,
            bool isMachineLearningEnabled,
            bool isDeepScanEnabled
        )
        {
            // The token is converted to a plain string at call time. Because the lambda runs on
            // every retry, the conversion and Map run again on each try.
            return Invoke(proxy => proxy.Reenable((string)token, Map(tpUrl, isMachineLearningEnabled, isDeepScanEnabled)));
        }

        public Task Disable()
        {
            return Invoke(proxy => proxy.Disable());
        }

        public async Task<Dictionary<string, DownloadInfo>> GetUnreportedMalwareEvents()
        {
            // Only the values of the returned dictionary are used. The result is rekeyed by each
            // info's Id, so two entries with the same Id make ToDictionary throw
            // ArgumentException.
            var infos = await Invoke(proxy => proxy.GetUnreportedMalwareEvents());
            return infos.Values
                .Select(Map)
                .ToDictionary(info => info.Id);
        }

        public Task MarkAsReportedMalwareEvents(IEnumerable<string> malwareEventIds)
        {
            return Invoke<object>(proxy =>
            {
                // ToArray runs inside the retried delegate, so the sequence is enumerated again on
                // each try.
                proxy.MarkAsReportedMalwareEvents(malwareEventIds.ToArray());
                return null;
            });
        }

        public async Task<Dictionary<DateTimeOffset, DailyStatistics>> GetUnreportedDailyStatistics()
        {
            var statistics = await Invoke(proxy => proxy.GetUnreportedDailyStatistics());
            // Rekeyed by DateOnlyUtc, so two statistics for the same date make ToDictionary throw.
            return statistics.Values
                .Select(Map)
                .ToDictionary(x => x.DateOnlyUtc);
        }

        public Task MarkAsReportedDailyStatistics(Dictionary<DateTimeOffset, string> reported)
        {
            return Invoke<object>(proxy =>
            {
                proxy.MarkAsReportedDailyStatistics(reported);
                return null;
            });
        }

        /// <summary>
        /// Explicit implementation: the service calls this through the callback contract, and it
        /// raises the public MalwareFound event with the domain model.
        /// </summary>
        void IThreatProtectCallback.MalwareFound(ServiceContracts.ThreatProtection.Models.DownloadInfo info)
        {
            MalwareFound?.Invoke(this, Map(info));
        }

        protected override ServiceChannel_SafeChannel CreateChannel()
        {
            ServiceChannel_SafeChannel serviceChannel = base.CreateChannel();
            
            // Raised after the base has registered the callback. That happens on the first
            // connection too, and it runs inside the caller's lock and retry loop, so handlers run
            // there.
            ReconnectedToService?.Invoke(this, EventArgs.Empty);

            return serviceChannel;
        }

        private static ServiceContracts.ThreatProtection.Models.ThreatProtectConfig Map(Uri tpUrl, bool isMachineLearningEnabled, bool isDeepScanEnabled)
        {
            return new ServiceContracts.ThreatProtection.Models.ThreatProtectConfig
            {
                TpBaseAddress = tpUrl,
                IsMachineLearningEnabled = isMachineLearningEnabled,
                IsDeepScanEnabled = isDeepScanEnabled
            };
        }

        /// <summary>
        /// File scans are mapped with the FileScanDetails overload and copied into an array.
        /// </summary>
        private static DownloadInfo Map(ServiceContracts.ThreatProtection.Models.DownloadInfo info)
        {
            return new DownloadInfo(
                info.Id,
                info.ScanEndedAt,
                info.Filename,
                info.DownloadOrigin,
                info.FileScans.Select(Map).ToArray()
            );
        }

        private static FileScanDetails Map(ServiceContracts.ThreatProtection.Models.FileScanDetails fsd)
        {
            return new FileScanDetails(fsd.Error, fsd.Filename, fsd.FileSize, fsd.ScanDuration, fsd.MalwareName);
        }

        private static DailyStatistics Map(ServiceContracts.ThreatProtection.Models.DailyStatistics s)
        {
            return new DailyStatistics(s.DateOnlyUtc, s.ScanStatusCounts, s.Downloads, s.MalwareDownloads, s.RecordVersion);
        }
    }
}
