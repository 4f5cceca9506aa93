/*
 * Adds two custom headers to every request before forwarding it: X-Device-Name with the local
 * machine name, and X-Device-Identifier with the value from IDeviceId.Get(). The identifier is
 * fetched again for each request.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.DeviceId;

namespace CalsaTra.Infrastructure.Api.Handlers
{
    public class XDeviceHeadersHandler : DelegatingHandler
    {
        private readonly IDeviceId _deviceId;

        public XDeviceHeadersHandler(IDeviceId deviceId)
        {
            _deviceId = deviceId;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Add("X-Device-Name", System.Environment.MachineName);
            request.Headers.Add("X-Device-Identifier", _deviceId.Get());

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
