/*
 * Slows down repeated calls to the same URI. Each request is added to a per-URI history that
 * covers about the last hour. Once that history holds more than Threshold entries, the request
 * waits for an exponentially growing delay before it goes on. The count includes the current
 * request and every earlier one still in the window, whether that one was delayed, finished or
 * failed. The history belongs to the handler instance and lasts as long as it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.DateTime;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class RequestLimitingHandler : DelegatingHandler
    {
        private const int Threshold = 40;        // how many requests per interval we start delaying
        private const int LogFirstTime = 60;
        private const int LogEveryXRequests = 200;
        private const int MaxSecondsDelay = 1800;  // maximum delay for a single call (half hour)
        private const double TimeoutBase = 1.15; // formula to calculate delay is Math.Pow(TimeoutBase, numberOfRequest - Threshold), rounded to 3 decimal places and capped at MaxSecondsDelay
        private readonly ILog _log;
        private readonly IDateTime _dateTime;
        private readonly TimeSpan _interval = TimeSpan.FromHours(1);
        /// <summary>
        /// Keyed by full URI, so query strings count separately. Plain Dictionary and List, guarded
        /// by locking on this dictionary so concurrent calls through one instance are safe.
        /// </summary>
        private readonly Dictionary<Uri, List<RequestInfo>> _requestHistoryByUri = new Dictionary<Uri, List<RequestInfo>>();

        public RequestLimitingHandler(IDateTime dateTime, ILog log)
        {
            _dateTime = dateTime;
            _log = log;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var (count, currentRequestInfo) = AdjustRequestHistory(request.RequestUri);

            // The 41st request in the window waits 1.15 s, the 50th waits 1.15^10 ≈ 4.046 s, and
            // from the 94th on the 1800 s cap applies, since 1.15^54 ≈ 1896.
            if (count > Threshold)
            {
                await DelayRequest(request.RequestUri, count, cancellationToken);
            }

            try
            {
                currentRequestInfo.IsExecuting = true;
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                currentRequestInfo.IsExecuting = false;
            }
        }

        private (int, RequestInfo) AdjustRequestHistory(Uri uri)
        {
            lock (_requestHistoryByUri)
            {
                if (!_requestHistoryByUri.TryGetValue(uri, out var requestInfos))
                {
                    _requestHistoryByUri.Add(uri, requestInfos = new List<RequestInfo>());
                }

                // Age is truncated to whole minutes before comparing with 60, so an entry 60 min
                // 59 s old still counts, and it drops only once 61 minutes have passed.
                requestInfos.RemoveAll(ri => Math.Truncate((_dateTime.Now - ri.When).TotalMinutes) > _interval.TotalMinutes);

                // The new entry is added after pruning and inside the lock, so the returned count
                // always includes the current request.
                var requestInfo = new RequestInfo(_dateTime.Now);
                requestInfos.Add(requestInfo);

                return (requestInfos.Count, requestInfo);
            }
        }

        private async Task DelayRequest(Uri uri, int requestCount, CancellationToken cancellationToken)
        {
            var delay = CalculateExponentialDelay(requestCount);
            // Cancelling the token ends the wait with a TaskCanceledException; the request's entry
            // stays in the history and keeps counting.
            await Task.Delay(delay, cancellationToken);
        }

        private TimeSpan CalculateExponentialDelay(int requestCount)
        {
            var seconds = Math.Pow(TimeoutBase, requestCount - Threshold);
            seconds = Math.Round(seconds, 3);
            seconds = Math.Min(MaxSecondsDelay, seconds);
            return TimeSpan.FromSeconds(seconds);
        }

        private class RequestInfo
        {
            public RequestInfo(DateTime now)
            {
                When = now;
            }

            public DateTime When { get; }
            public bool IsExecuting { get; set; }
        }
    }
}
