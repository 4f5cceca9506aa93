/*
 * Stands in for the OpenVPN adapter where it cannot run: it accepts the same TCP and UDP variants,
 * but each connect attempt ends with a Disconnected state followed by a "Platform not supported"
 * error, and disconnect and state queries always report Disconnected.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using static CalsaTra.Domain.Vpn.MultiProtocolServerVpn;
#pragma warning disable 67

namespace CalsaTra.Service.Infra.Vpn.OpenVpn
{
    public class OpenVpnConnectionAdapterMock : IVpnProtocolAdapter
    {
        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            return vpnProtocol is VpnTechnology.OpenTcp or VpnTechnology.OpenUdp;
        }

        public Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            return Task.Run(() =>
            {
                // The ?. operator skips evaluating arguments when no handler is attached, so the
                // null-server check only runs if StateChanged has subscribers, and any exception
                // it throws ends up in the returned task.
                StateChanged?.Invoke(this, CreateDisconnectedState(server?.ConnectionAttempt  ?? throw new ArgumentNullException(nameof(server))));
                ErrorOccurred?.Invoke(this, new VpnErrorEventArgs(VpnError.Other, null, "Platform not supported", server.ConnectionAttempt));
            });
        }

        public Task Disconnect()
        {
            return Task.Run(() =>
            {
                StateChanged?.Invoke(this, CreateDisconnectedState());
            });
        }

        public Task<VpnStateEventArgs> GetCurrentState()
        {
            return Task.FromResult(CreateDisconnectedState());
        }

        private VpnStateEventArgs CreateDisconnectedState(ConnectionAttemptInfo connectionAttemptInfo = null)
        {
            return new VpnStateEventArgs(VpnState.Disconnected, connectionAttemptInfo, "PlatformNotSupported");
        }
    }
}
