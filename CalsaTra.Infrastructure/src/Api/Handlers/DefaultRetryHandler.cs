using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Exceptions.RemoteError;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    /// <summary>
    /// Sends a request up to three times, a second apart, when the network fails or the server
    /// answers with an internal error; other errors pass at once.
    /// </summary>
    public class DefaultRetryHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return new Retry()
                .SetNumOfRetries(3)
                .SetSleepInBetween(TimeSpan.FromSeconds(1))
                .RetryOn(ex => ex is HttpRequestException or InternalServerRemoteException)
                .ThrowIfAllFail(() => base.SendAsync(request, cancellationToken));
        }
    }
}
