/*
 * Implements the same adapter and key generator interfaces without any SDK. Each connect attempt
 * reports Disconnected and then a "Platform not supported" error for that attempt. Disconnect and
 * state queries report Disconnected with the "PlatformNotSupported" state name, and key generation
 * returns empty strings.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using static CalsaTra.Domain.Vpn.MultiProtocolServerVpn;
using CalsaTra.Infrastructure.Vpn;
using System;
using System.Threading.Tasks;
using static DalnoTro.Utils.Option;

namespace CalsaTra.Service.Infra.Vpn.ValsaLia
{
    public class ValsaLiaConnectionAdapterMock : IVpnProtocolAdapter, IValsaLiaKeyGenerator
    {
        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public bool CanConnect(VpnTechnology vpnProtocol) => vpnProtocol == VpnTechnology.ValsaLia;

        /// <summary>
        /// Events are raised inside Task.Run; a null server throws there, so the exception surfaces
        /// through the returned Task and neither event is raised.
        /// </summary>
        public Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
            => Task.Run(() =>
            {
                StateChanged?.Invoke(
                    this,
                    CreateDisconnectedState(
                        server?.ConnectionAttempt ?? throw new ArgumentNullException(nameof(server))));
                ErrorOccurred?.Invoke(
                    this,
                    new VpnErrorEventArgs(
                        VpnError.UnknownValsaLiaError,
                        null,
                        "Platform not supported",
                        server.ConnectionAttempt));
            });

        public Task Disconnect() => Task.Run(() => StateChanged?.Invoke(this, CreateDisconnectedState()));

        public Task<VpnStateEventArgs> GetCurrentState() => Task.FromResult(CreateDisconnectedState());

        /// <summary>
        /// The tag is None when no attempt is given, as happens for Disconnect and GetCurrentState.
        /// </summary>
        private VpnStateEventArgs CreateDisconnectedState(ConnectionAttemptInfo connectionAttemptInfo = null)
            => new VpnStateEventArgs(
                CalsaTra.Domain.Vpn.Models.VpnState.Disconnected,
                (connectionAttemptInfo != null) ? Some(connectionAttemptInfo) : None<ConnectionAttemptInfo>(),
                "PlatformNotSupported");

        /// <summary>
        /// Returns two empty strings, the same result the real adapter gives when its SDK failed to
        /// load.
        /// </summary>
        public async Task<(string privateKey, string publicKey)> GenerateKeys()
        {
            return (string.Empty, string.Empty);
        }
    }
}
