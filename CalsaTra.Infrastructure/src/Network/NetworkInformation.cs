using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using Newtonsoft.Json;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;

namespace CalsaTra.Infrastructure.Network
{
    public class NetworkInformation : INetworkInformation
    {
        private readonly ILog _log;
        private readonly Retry _networkInterfaceRetry;
        private readonly Retry _webRequestRetry;
        /// <summary>
        /// Server address used when the attempt carries no client VPN local IP.
        /// </summary>
        private readonly IPAddress _defaultValsaLiaServerLocalIp = IPAddress.Parse("10.6.12.1");

        public NetworkInformation(ILog log)
        {
            _log = log;
            // Only NetworkInformationException is retried for adapter enumeration; a missing
            // adapter returns None without throwing and so is not retried by this policy.
            _networkInterfaceRetry = new Retry()
                .SetNumOfRetries(20)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(200))
                .WithLog((msg, ex) => { _log.Warn($"NetworkInterface -> Error: {msg}.", ex); })
                .RetryOn(ex => ex is NetworkInformationException);

            // Only HttpRequestException is retried for the web call. EnsureSuccessStatusCode
            // raises it for non-success status codes, so those are retried too.
            _webRequestRetry = new Retry()
                .SetNumOfRetries(10)
                .SetSleepInBetween(TimeSpan.FromSeconds(1))
                .WithLog((msg, ex) =>
                {
                    // GetInnermostMessage walks InnerException to the deepest exception, whose
                    // message is logged alongside the outer one.
                    _log.Warn(
                        $"Exception while getting local ip through web request: {msg}. Inner exception message: {GetInnermostMessage(ex)}");
                })
                .RetryOn(ex => ex is HttpRequestException);
        }

        /// <summary>
        /// Throws for any protocol other than the two OpenVPN kinds and ValsaLia.
        /// </summary>
        public async Task<Option<IPAddress>> GetVpnLocalIp(ConnectionAttemptInfo connectionAttemptInfo,
            CancellationToken cancellationToken)
        {
            switch (connectionAttemptInfo.VpnProtocol)
            {
                case VpnTechnology.OpenUdp:
                case VpnTechnology.OpenTcp:
                    // The adapter is matched by its exact Description string, not by its name.
                    return await GetVpnAdapterIp("TAP-CalsaTra Windows Adapter V9", cancellationToken);
                case VpnTechnology.ValsaLia:
                    // With a known client IP the server is assumed to be .1 of the same network.
                    return await GetValsaLiaLocalIp(connectionAttemptInfo.ClientVpnLocalIp.HasValue
                        ? CalculateServerIpInLocalValsaLiaNetwork(connectionAttemptInfo.ClientVpnLocalIp.Value)
                        : _defaultValsaLiaServerLocalIp, cancellationToken);
                default:
                    throw new ArgumentOutOfRangeException(nameof(connectionAttemptInfo.VpnProtocol),
                        connectionAttemptInfo.VpnProtocol, null);
            }
        }

        private Task<Option<IPAddress>> GetVpnAdapterIp(string adapterName, CancellationToken cancelToken)
        {
            // Task.Run keeps the synchronous interface enumeration off the caller's thread.
            return Task.Run(() => _networkInterfaceRetry.FallbackIfAllFail(async () =>
            {
                // Within a single Retry attempt, the adapter lookup is tried three times, 200 ms
                // apart. Cancelling the token makes Task.Delay throw.
                for (var i = 0; i < 3; i++)
                {
                    var adapterExternalAddress = GetAdapterUnicastAddress(adapterName);
                    if (adapterExternalAddress != null) return adapterExternalAddress;
                    _log.Error("Haven't found any connected VPN adapters. Retrying...");
                    await Task.Delay(200, cancelToken);
                }

                _log.Warn("Haven't found any connected VPN adapters");
                return Option<IPAddress>.None;
            }, Option<IPAddress>.None), cancelToken);
        }

        /// <summary>
        /// Returns the first IPv4 address of the first adapter that has the given description, is
        /// Up, and owns an IPv4 address. Adapters that are down or have only IPv6 are skipped, and
        /// a later adapter with the same description can still match. If none qualifies, the result
        /// is null.
        /// </summary>
        private IPAddress GetAdapterUnicastAddress(string adapterDescription)
        {
            var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in allNetworkInterfaces)
            {
                if (networkInterface.Description != adapterDescription) continue;

                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    _log.Info(
                        $"Adapter {networkInterface.Name} ({networkInterface.Description}) was {networkInterface.OperationalStatus}");
                    continue;
                }

                var ipProperties = networkInterface.GetIPProperties();
                var addresses = ipProperties.UnicastAddresses;
                foreach (var address in addresses)
                {
                    _log.Info(
                        $"Vpn adapter's {networkInterface.Name} ({networkInterface.Description}) unicast address : {address.Address} found of AddressFamily: {address.Address.AddressFamily}");

                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address.Address;
                    }
                }

                _log.Warn(
                    $"Connected adapter {networkInterface.Name} ({networkInterface.Description}) had no IPv4 unicast addresses");
            }

            return null;
        }

        private async Task<Option<IPAddress>> GetValsaLiaLocalIp(IPAddress serverLocalIp, CancellationToken cancellationToken)
        {
            return await _webRequestRetry.FallbackIfAllFail(async () =>
            {
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync($"http://{serverLocalIp}:4444/ip", cancellationToken);
                    response.EnsureSuccessStatusCode();

                    // An anonymous-type template telling DeserializeAnonymousType which field to
                    // read.
                    var responseDefinition = new { dynamic_ip = "" };
                    var responseString = await response.Content.ReadAsStringAsync();
                    var jsonResponse = JsonConvert.DeserializeAnonymousType(responseString, responseDefinition);
                    // A missing, empty or unparsable dynamic_ip yields None rather than an error,
                    // so it is not retried.
                    return IPAddress.TryParse(jsonResponse?.dynamic_ip ?? string.Empty, out var result)
                        ? result
                        : Option<IPAddress>.None;
                }
            }, Option<IPAddress>.None);
        }

        private static IPAddress CalculateServerIpInLocalValsaLiaNetwork(IPAddress clientVpnLocalIp)
        {
            var addressAsBytes = clientVpnLocalIp.GetAddressBytes();
            addressAsBytes[addressAsBytes.Length - 1] = 1;
            return new IPAddress(addressAsBytes);
        }

        /// <summary>
        /// ex must be non-null; returns the message of the deepest InnerException, or ex's own
        /// message if it has none.
        /// </summary>
        internal static string GetInnermostMessage(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex.Message;
        }
    }
}
