/*
 * Presents several protocol-specific VPN adapters as one VPN service. Connect picks the DNS
 * servers, disconnects every adapter that can't handle the server's protocol and hands the
 * connection to the one that can. Adapter state and error events are re-raised from this object.
 * Credentials and the custom DNS map arrive as events and are stored for later connects, and
 * threat-block DNS set by SetDnsServers overrides custom DNS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Domain.VpnStatus;

namespace CalsaTra.Domain.Vpn
{
    public class MultiProtocolVpnService : IVpnService,
        IListen<ServiceCredentialsChangedEvent>,
        IListen<CustomDnsesChangedEvent>
    {
        private readonly IEnumerable<IVpnServiceAdapter> _vpnServiceAdapters;
        private readonly ICurrentConnection _currentConnection;
        /// <summary>
        /// None until credentials arrive; until then Connect reports Disconnected instead of
        /// connecting.
        /// </summary>
        private Option<ServiceCredentials> _serviceCredentials;
        private DnsServers _threatBlockDnsServers = DnsServers.Empty;
        private Dictionary<string, DnsServers> _serverHostnameToCustomDnsMap = new Dictionary<string, DnsServers>();

        public MultiProtocolVpnService(IEnumerable<IVpnServiceAdapter> vpnServiceAdapters, ICurrentConnection currentConnection)
        {
            _vpnServiceAdapters = vpnServiceAdapters;
            _currentConnection = currentConnection;

            // Forwarding handlers are attached here, so the state and error events of every
            // adapter surface through this object's events.
            _vpnServiceAdapters.Apply(vpnService =>
            {
                vpnService.StateChanged += OnStateChanged;
                vpnService.ErrorOccurred += OnErrorOccurred;
            });
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public Task ClearFootprint()
        {
            return Task.WhenAll(_vpnServiceAdapters.Select(a => a.ClearFootprint()));
        }

        public async Task Connect(ServerDetails server)
        {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            if (!_serviceCredentials.HasValue)
            {
                // An event must be sent so that the app would not hang
                StateChanged?.Invoke(this,
                    new VpnStateEventArgs(VpnState.Disconnected,
                        Option<ConnectionAttemptInfo>.None));

                await Disconnect();
                return;
            }

            var serviceCredentials = _serviceCredentials.Value;
            // Both checks throw InvalidOperationException rather than connecting with a missing
            // username or password.
            if (serviceCredentials.Username == null)
            {
                throw new InvalidOperationException(
                    $"Service credentials username was null when calling {nameof(Connect)}()");
            }

            if (serviceCredentials.Password == null)
            {
                throw new InvalidOperationException(
                    $"Service credentials password was null when calling {nameof(Connect)}()");
            }

            // Threat-block DNS takes precedence; custom DNS applies only to ValsaLia servers whose
            // hostname is in the map; otherwise no DNS override.
            var dnsServers = !_threatBlockDnsServers.Equals(DnsServers.Empty)
                ? _threatBlockDnsServers
                : server.ConnectionAttempt.VpnProtocol == VpnTechnology.ValsaLia &&
                  _serverHostnameToCustomDnsMap.TryGetValue(server.ConnectionAttempt.Hostname, out var customDns)
                    ? customDns
                    : DnsServers.Empty;

            // Adapters for other protocols are disconnected first, awaited together, so none of
            // them stays up alongside the new connection.
            await Task.WhenAll(_vpnServiceAdapters
                .Where(a => !a.CanConnect(server.ConnectionAttempt.VpnProtocol))
                .Select(a => a.Disconnect()));

            // Single throws InvalidOperationException if no adapter, or more than one, reports
            // that it can handle the protocol.
            await _vpnServiceAdapters
                .Single(a => a.CanConnect(server.ConnectionAttempt.VpnProtocol))
                .Connect(server, serviceCredentials, dnsServers);
        }

        public Task Disconnect()
        {
            return Task.WhenAll(_vpnServiceAdapters.Select(a => a.Disconnect()));
        }

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var statuses = await Task.WhenAll(_vpnServiceAdapters.Select(a => a.GetCurrentState()));

            // Prefers the first adapter state that is not NotConnected. If all are NotConnected,
            // the first adapter's state is returned, and First throws on an empty adapter list.
            return statuses.FirstOrDefault(vpnState => vpnState.ConnectionState != VpnConnectionState.NotConnected) ??
                   statuses.First();
        }

        /// <summary>
        /// Storing DnsServers.Empty lets custom DNS apply again on the next Connect; the current
        /// connection is not touched here.
        /// </summary>
        public Task SetDnsServers(DnsServers dnsServers)
        {
            return SyncTask.Run(() => _threatBlockDnsServers = dnsServers);
        }

        /// <summary>
        /// Every credential change disconnects all adapters, so the next connection uses the new
        /// credentials.
        /// </summary>
        public async Task Handle(ServiceCredentialsChangedEvent e)
        {
            _serviceCredentials = e.ServiceCredentials;
            await Disconnect();
        }

        public Task Handle(CustomDnsesChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                var oldMap = _serverHostnameToCustomDnsMap;
                _serverHostnameToCustomDnsMap = e.ServerHostnameToCustomDnsMap;

                // A Disconnected state for the active connection is raised only under two
                // conditions. The current OS user's connection must be active, and its hostname's
                // custom DNS entry must have been added, removed or changed.
                if (_currentConnection.IsActiveByCurrentOsUser && IsCustomDnsChanged(e.ServerHostnameToCustomDnsMap, oldMap, _currentConnection.ActiveInfo.Hostname))
                {
                    OnStateChanged(this, new VpnStateEventArgs(VpnState.Disconnected, _currentConnection.ActiveInfo));
                }
            });
        }

        private bool IsCustomDnsChanged(Dictionary<string, DnsServers> newMap, Dictionary<string, DnsServers> oldMap, string hostname)
        {
            // A difference in presence counts as a change; for example, old {h: X} and new {} give
            // true != false. When both maps have the hostname, the values are compared with
            // Equals.
            return oldMap.TryGetValue(hostname, out var oldDns) != newMap.TryGetValue(hostname, out var newDns) ||
                   !Equals(oldDns, newDns);
        }

        private void OnErrorOccurred(object sender, VpnErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(sender, e);
        }

        /// <summary>
        /// The sender is forwarded unchanged, so subscribers see which adapter raised the event.
        /// </summary>
        private void OnStateChanged(object sender, VpnStateEventArgs e)
        {
            StateChanged?.Invoke(sender, e);
        }
    }
}
