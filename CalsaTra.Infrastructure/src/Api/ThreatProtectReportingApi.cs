/*
 * Sends threat-protection reports to a reporting service whose base URI is supplied on each call.
 * Each report method projects its domain records into value tuples, serializes them to JSON with
 * the client SDK's shared settings and posts them through the inherited Send, reading the reply
 * with an empty-response deserializer. The SDK base class is built from the configured base API
 * URL and the token extensions, but the report requests are addressed from the caller's URI.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Infrastructure.Api.Deserializers;
using static CalsaTra.Domain.ThreatProtection.ThreatProtectMalwareEventsReporting;
using CalsaTra.Domain.ThreatProtection.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using static CalsaTra.Domain.ThreatProtection.ThreatProtectDailyStatisticsReporting;
using CalsaTra.Infrastructure.Api.Models;


namespace CalsaTra.Infrastructure.Api
{
    public class ThreatProtectReportingApi : ManagerBase<TokensWith2Fa>,
        IThreatProtectMalwareEventsReportingApi,
        IThreatProtectDailyStatisticsReportingApi
    {
        /// <summary>
        /// new Uri on BaseApiUrl throws UriFormatException when the configured value is not an
        /// absolute URI, so a bad setting fails here rather than on a later request.
        /// </summary>
        public ThreatProtectReportingApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <summary>
        /// Send malware info to TpReporting
        /// </summary>
        /// <param name="malware">Collection of malware info</param>
        /// <param name="tpReportingBaseUri">TpReporting URI</param>
        /// <param name="cancellationToken"></param>
        public async Task ReportMalware(IEnumerable<DownloadInfo> malware, Uri tpReportingBaseUri,
            CancellationToken cancellationToken = default)
        {
            // Select is lazy, so the records are read only while SerializeObject runs. A null
            // DownloadOrigin is sent as an empty string. ScanEndedAt is sent as whole Unix
            // seconds, so a scan ending 90.7 seconds after the epoch becomes 90. Tuple element
            // names are not kept at runtime, so the JSON field names depend on the serializer
            // settings and not on the names written here.
            var data = malware.Select(m => (m.Filename, m.Id, m.DownloadOrigin ?? string.Empty, m.ScanEndedAt.ToUnixTimeSeconds(),
                m.FileScans.Select(r => (r.Filename, r.MalwareName))));

            // The path begins with a slash, so it replaces any path on tpReportingBaseUri: a base
            // whose path is /api/ still posts to
            // /v1/threat-protection/download-protection/report-threat on the same host.
            await Send(new HttpRequestMessage(
                method: HttpMethod.Post,
                requestUri: new Uri(tpReportingBaseUri, "/v1/threat-protection/download-protection/report-threat"))
            {
                Content = new StringContent(JsonConvert.SerializeObject(data, ClientApiFormats.JsonSettings),
                    Encoding.UTF8, "application/json")
            }, new EmptyResponseDeserializer(), cancellationToken);
        }

        /// <summary>
        /// Send statistics info to TpReporting
        /// </summary>
        /// <param name="statistics">Collection of daily statistics info</param>
        /// <param name="tpReportingBaseUri">TpReporting URI</param>
        /// <param name="cancellationToken"></param>
        public async Task ReportStatistics(IEnumerable<DailyStatistics> statistics, Uri tpReportingBaseUri,
            CancellationToken cancellationToken = default)
        {
            // Each day becomes its date in Unix seconds paired with a nested tuple of download
            // count, malware download count and scan status counts, so the date and its figures
            // serialize at separate levels.
            var data = statistics.Select(stat =>
                (stat.DateOnlyUtc.ToUnixTimeSeconds(), (stat.Downloads, stat.MalwareDownloads, stat.ScanStatusCounts)));

            await Send(new HttpRequestMessage(
                method: HttpMethod.Post,
                requestUri: new Uri(tpReportingBaseUri, "/v1/threat-protection/statistics"))
            {
                Content = new StringContent(JsonConvert.SerializeObject(data, ClientApiFormats.JsonSettings),
                    Encoding.UTF8, "application/json")
            }, new EmptyResponseDeserializer(), cancellationToken);
        }
    }
}
