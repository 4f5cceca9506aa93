/*
 * Delegating handler that passes each request to the inner handler and returns its response as is.
 * It holds a log and a static helper that turns response headers into a dictionary through
 * SensitiveHeaderRedactor.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Infra.Log;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class FinalApiExceptionMapHandler : DelegatingHandler
    {
        private readonly ILog _log;

        public FinalApiExceptionMapHandler(ILog log)
        {
            _log = log;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return base.SendAsync(request, cancellationToken);
        }

        private static Dictionary<string, string> Map(System.Net.Http.Headers.HttpResponseHeaders headers) =>
            SensitiveHeaderRedactor.Redact(headers);
    }
}
