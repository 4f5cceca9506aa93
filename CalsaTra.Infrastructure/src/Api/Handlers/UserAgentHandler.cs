/*
 * Appends two User-Agent entries to every request before forwarding it. The first is a product
 * token with the app's major.minor.build version. The second is a parenthesised comment carrying
 * the build revision plus the OS version and friendly name from IOsInfo.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Os;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class UserAgentHandler : DelegatingHandler
    {
        private readonly Version _version;
        private readonly IOsInfo _osInfo;

        public UserAgentHandler(Version version,
                                IOsInfo osInfo)
        {
            _version = version;
            _osInfo = osInfo;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("CalsaTra", $"{_version?.Major ?? 0}.{_version?.Minor ?? 0}.{_version?.Build ?? 0}"));
            // The single-string constructor takes a comment, which must be enclosed in
            // parentheses, hence the brackets inside the text.
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue(
                $"(com.lorberel.windows.teams; build: {_version?.Revision ?? 0}; Windows NT {_osInfo.Version}; {_osInfo.FriendlyName})"));

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
