/*
 * Logs each outgoing request at Info level as its method and last URI path segment, then forwards
 * it unchanged. For example, GET /api/v1/users?page=2 is logged as GET users, leaving out host and
 * query.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class RequestLoggingHandler : DelegatingHandler
    {
        private readonly ILog _log;

        public RequestLoggingHandler(ILog log)
        {
            _log = log;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _log.Info($"{request.Method} {request.RequestUri.Segments.LastOrDefault()}");
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
