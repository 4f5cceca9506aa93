using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Vpn.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Picks the next server to try: protocols come from the chooser, and within a protocol servers
    /// not yet tried are offered to the best-server picker.
    /// </summary>
    public class VpnRetryQueue
    {
        private readonly ILog _log;
        private readonly IBestServerPicker _serverRatingCalculator;
        private readonly IVpnProtocolChooser _vpnProtocolChooser;
        private readonly CurrentHelper _currentHelper = new CurrentHelper();

        /// <summary>
        /// IPs already tried per protocol; cleared on reset and when a protocol's servers are all
        /// used up.
        /// </summary>
        private Dictionary<VpnTechnology, List<IPAddress>> _serversHistory = new Dictionary<VpnTechnology, List<IPAddress>>();

        public VpnRetryQueue(ILog log,
            IBestServerPicker serverRatingCalculator,
            IVpnProtocolChooser vpnProtocolChooser)
        {
            _log = log;
            _serverRatingCalculator = serverRatingCalculator;
            _vpnProtocolChooser = vpnProtocolChooser;
        }

        /// <summary>
        /// Gets a cached <see cref="ServerDetails"/>. For it to be not null, <see cref="MoveNext"/> must be first called.
        /// </summary>
        public ServerDetails Current => _currentHelper.ServerDetails;

        /// <summary>
        /// Empty until Reset sets a gateway, and again after Clear.
        /// </summary>
        public bool IsEmpty => _currentHelper.Gateway == null;

        public async Task<VpnRetryQueue> Reset(Gateway gateway)
        {
            _serversHistory.Clear();
            _currentHelper.UpdateGateway(gateway);
            // Clear may run during this await; a null gateway afterwards means the attempt was
            // dropped, so it ends with cancellation.
            var vpnProtocolChooser = await _vpnProtocolChooser.EnsureSettingsLoadedBeforeReset();
            if (_currentHelper.Gateway == null)
            {
                var message = $"Connection attempt to {gateway.Identifier} was abandoned while waiting for the VPN protocol setting";
                _log.Info(message);
                throw new OperationCanceledException(message);
            }
            vpnProtocolChooser.Reset(GetDistinctProtocols(_currentHelper.Gateway));
            return this;
        }

        public void ResetWithSameGateway()
        {
            _serversHistory.Clear();
            try
            {
                // With no gateway the protocol list is empty, and the chooser's failure is ignored
                // here.
                _vpnProtocolChooser.Reset(GetDistinctProtocols(_currentHelper.Gateway));
            }
            catch (FailedToChooseServerException)
            {
            }
        }

        /// <summary>
        /// Gets next <see cref="ServerDetails"/> to try to connect with.
        /// </summary>
        /// <returns>The next <see cref="ServerDetails"/>.</returns>
        /// <remarks>It creates new <see cref="ServerDetails"/> and caches it into <see cref="Current"/></remarks>
        public VpnRetryQueue MoveNext()
        {
            var remainingNextProtocolServers = GetRemainingNextProtocolServers();
            var chosenServer = _serverRatingCalculator.GetBestServer(remainingNextProtocolServers);
            // The entry exists because MoveToNextProtocol adds it for the returned protocol.
            _serversHistory[chosenServer.Technology].Add(chosenServer.Ip);
            // Each move raises the attempt id, so a retry to the same server is a new attempt.
            _currentHelper.UpdateServerAndProtocol(chosenServer, _vpnProtocolChooser.IsPreferredProtocol());
            return this;
        }

        public void Clear() => _currentHelper.Clear();

        /// <summary>
        /// Updates <see cref="Current"/> according to the provided <paramref name="gw"/> and
        /// checks whether the <see cref="Current"/> server no longer exist in <paramref name="gw"/>,
        /// in which case it resets <see cref="VpnRetryQueue"/> and moves to next server.
        /// </summary>
        /// <param name="gw">The gateway which could contain our <see cref="Current"/> server.</param>
        /// <returns>Next <see cref="ServerDetails"/> if reconnect is needed.</returns>
        public Option<ServerDetails> UpdateAndCheckReconnectRequired(Gateway gw)
        {
            if (_currentHelper.Gateway == null)
            {
                return Option<ServerDetails>.None;
            }

            // Taken before the gateway update, which rebuilds Current from the new gateway's data.
            var oldConnectionAttempt = Current?.ConnectionAttempt;
            // We need the id to be valid in order to use _vpnProtocolChooser.
            _currentHelper.UpdateGateway(gw);

            if (oldConnectionAttempt == null)
            {
                // There is nothing to temp, presumably no reconnect is yet in progress.
                return Option<ServerDetails>.None;
            }

            // When we need to reconnect is when the discovered protocol doesn't exist in the gateway
            // or current server doesn't exist in the gateway.
            if (_vpnProtocolChooser.TryUpdateSilently(GetDistinctProtocols(gw), oldConnectionAttempt.VpnProtocol) &&
                gw.Servers.Any(s => oldConnectionAttempt.IsToSameServer(s)))
            {
                return Option<ServerDetails>.None;
            }

            _serversHistory.Clear();
            _vpnProtocolChooser.Reset(GetDistinctProtocols(_currentHelper.Gateway));
            return MoveNext().Current;
        }

        private List<Server> GetRemainingNextProtocolServers()
        {
            var protocol = MoveToNextProtocol();
            var remainingServers = GetRemainingServers(protocol);

            if (remainingServers.Any())
            {
                return remainingServers;
            }

            // There are no more server with this protocol - clear history for next protocol
            _serversHistory[protocol].Clear();
            remainingServers = GetRemainingServers(protocol);

            if (remainingServers.Any())
            {
                return remainingServers;
            }

            // Current server must be also in list of servers. This is vpnProtocol reset logic.
            _vpnProtocolChooser.Reset(GetDistinctProtocols(_currentHelper.Gateway));
            return GetRemainingNextProtocolServers();
        }

        private List<Server> GetRemainingServers(VpnTechnology protocol)
        {
            return _currentHelper.Gateway.Servers
                .Where(s => s.Technology == protocol && !_serversHistory[protocol].Contains(s.Ip))
                .ToList();
        }

        private VpnTechnology MoveToNextProtocol()
        {
            var result = _vpnProtocolChooser.MoveToNext();

            if (!_serversHistory.ContainsKey(result))
            {
                _serversHistory.Add(result, new List<IPAddress>());
            }

            return result;
        }

        private static IEnumerable<VpnTechnology> GetDistinctProtocols(Gateway gateway) =>
            gateway?.Servers.Select(s => s.Technology).Distinct() ?? Array.Empty<VpnTechnology>();

        private class CurrentHelper
        {
            private Server _currentServer;
            private int _connectionAttemptId = 0;
            private bool _isPreferredProtocol = false;

            public ServerDetails ServerDetails { get; private set; }
            public Gateway Gateway { get; private set; }

            public void Clear()
            {
                _currentServer = null;
                Gateway = null;
                ServerDetails = null;
            }

            public void UpdateGateway(Gateway gateway)
            {
                // A different gateway id drops the chosen server, so Current becomes null until
                // the next MoveNext.
                if (Gateway?.Identifier != gateway?.Identifier)
                {
                    _currentServer = null;
                }

                Gateway = gateway;
                ServerDetails = Map(gateway, _currentServer, _connectionAttemptId, _isPreferredProtocol);
            }

            public void UpdateServerAndProtocol(Server server, bool isPreferredProtocol)
            {
                ServerDetails = Map(Gateway, _currentServer = server, ++_connectionAttemptId, _isPreferredProtocol = isPreferredProtocol);
            }

            public void UpdateConnectionAttemptId()
            {
                ServerDetails = Map(Gateway, _currentServer, ++_connectionAttemptId, _isPreferredProtocol);
            }

            /// <summary>
            /// Null routes become an empty array, as ConnectionAttemptInfo rejects null.
            /// </summary>
            private static ServerDetails Map(Gateway gateway, Server chosenServer, int connectionAttemptId, bool isPreferredProtocol)
            {
                return gateway != null && chosenServer != null
                    ? new ServerDetails(chosenServer.PublicKey,
                        new ConnectionAttemptInfo(connectionAttemptId,
                            gateway.Identifier,
                            gateway.Type,
                            gateway.Name,
                            chosenServer.Ip,
                            chosenServer.Technology,
                            chosenServer.Hostname,
                            chosenServer.ClientVpnLocalIp,
                            chosenServer.SplitTunnelRoutesThroughVpn ?? Array.Empty<Route>(),
                            chosenServer.SplitTunnelingType,
                            isPreferredProtocol))
                    : null;
            }
        }
    }
}
