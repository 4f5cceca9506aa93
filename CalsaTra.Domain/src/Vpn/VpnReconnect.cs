/*
 * Wraps the server-level VPN with a retry walk over servers for one gateway. Connect resets the
 * retry queue for the gateway and takes its first server, and every call on the server VPN goes
 * through one TaskQueue, whose tasks receive a cancellation token. State and error events from the
 * server VPN are filtered: events from an older attempt are dropped, and a Disconnected of the
 * current attempt moves on to the next server and is replaced by an emulated Connecting state. A
 * gateway update can start a reconnect or republish the last state. _lockObject guards the retry
 * queue, the active gateway id and the last state.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Infra.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    public class VpnReconnect
    {
        private readonly ILog _log;
        private readonly IAnalytics _analytics;
        private readonly VpnRetryQueue _vpnRetryQueue;
        private readonly Vpn.IServerVpn _serverVpn;
        private readonly IUserSettingsAndCacheRepository _repository;

        /// <summary>
        /// Every call on the server VPN made by this class is enqueued here.
        /// </summary>
        private readonly TaskQueue _vpnServiceTaskQueue;
        private readonly object _lockObject = new object();

        /// <summary>
        /// Id of the gateway being connected; set to null by Disconnect.
        /// </summary>
        private string _activeGatewayId;
        /// <summary>
        /// Last state forwarded or emulated; a gateway update uses it to republish the state with a
        /// changed attempt.
        /// </summary>
        private VpnStateEventArgs _lastState;

        public VpnReconnect(
            ILog log,
            IAnalytics analytics,
            Vpn.IServerVpn serverVpn,
            IBestServerPicker serverRatingCalculator,
            IVpnProtocolChooser vpnProtocolChooser,
            IUserSettingsAndCacheRepository repository)
        {
            _log = log;
            _analytics = analytics;
            _vpnRetryQueue = new VpnRetryQueue(log, serverRatingCalculator, vpnProtocolChooser);

            _serverVpn = serverVpn;
            _repository = repository;

            _vpnServiceTaskQueue = new TaskQueue();
            _serverVpn.StateChanged += OnStateChanged;
            _serverVpn.ErrorOccurred += OnErrorOccurred;
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;

        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public Task<VpnStateEventArgs> GetCurrentState()
        {
            return _serverVpn.GetCurrentState();
        }

        public Task Connect(Gateway gateway)
        {
            // The lock covers only the synchronous start of ResetRetryQueueAndConnect, up to its
            // first await that does not complete at once; the rest runs after the lock is
            // released.
            lock (_lockObject)
            {
                _activeGatewayId = gateway.Identifier;
                return ResetRetryQueueAndConnect(gateway);
            }
        }

        public Task Disconnect()
        {
            lock (_lockObject)
            {
                // Once the retry queue reports IsEmpty, OnStateChanged forwards events without
                // retry handling, so the coming Disconnected is passed on instead of starting a
                // reconnect.
                _vpnRetryQueue.Clear();
                _activeGatewayId = null;

                return _vpnServiceTaskQueue.Enqueue(_ => _serverVpn.Disconnect());
            }
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            try
            {
                Task reconnectTask = null;
                VpnStateEventArgs updatedState = null;
                lock (_lockObject)
                {
                    // Returns when the active gateway id is not found in the update.
                    var gateway = e.GatewaysDictionary.GetById(_activeGatewayId);
                    if (!gateway.HasValue)
                    {
                        return;
                    }

                    // A returned server means reconnecting to it; that reconnect is enqueued while
                    // the lock is held and awaited after it is released.
                    var reconnectServer = _vpnRetryQueue.UpdateAndCheckReconnectRequired(gateway.Value);
                    if (reconnectServer.HasValue)
                    {
                        //No lock, because this task will be enqueued into _vpnServiceTaskQueue and VPN will be disconnecting 
                        // before connecting to a list of servers
                        reconnectTask = _vpnServiceTaskQueue.Enqueue(c => ConnectInternal(reconnectServer.Value, c));
                    }
                    else
                    {
                        var lastState = _lastState;
                        // Otherwise, unless the last state is Disconnected, a change in the
                        // queue's current attempt compared with the last state's server reissues
                        // the last state with the new attempt.
                        if ((lastState == null || lastState.ConnectionState != VpnState.Disconnected) &&
                            HasConnectionAttemptChangedFromLastEvent())
                        {
                            _lastState = updatedState = new VpnStateEventArgs(_lastState.ConnectionState, _vpnRetryQueue.Current.ConnectionAttempt, _lastState.InternalStateName);
                        }
                    }
                }

                // Awaiting and raising StateChanged happen outside the lock, so handlers do not
                // run while it is held.
                if (reconnectTask != null)
                {
                    await reconnectTask;
                }
                else if (updatedState != null)
                {
                    StateChanged?.Invoke(this, updatedState);
                }
            }
            catch (DomainException ex)
            {
                _log.Warn("Reconnect exception", ex);
            }
            catch (OperationCanceledException)
            {
                _log.Info("Reconnect (because of Gateways update) was cancelled");
            }
        }

        private bool HasConnectionAttemptChangedFromLastEvent()
        {
            // False when the queue has no current entry, there is no last state, or the last state
            // carries no server.
            return _vpnRetryQueue.Current != null
                   && _lastState != null
                   && _lastState.Server.HasValue && !_lastState.Server.Value.Equals(_vpnRetryQueue.Current.ConnectionAttempt);
        }

        private async Task ResetRetryQueueAndConnect(Gateway gateway)
        {
            VpnRetryQueue retryQueue = await _vpnRetryQueue.Reset(gateway);
            // MoveNext must run before Current gives the first server.
            var server = retryQueue.MoveNext().Current;

            //No lock, because this task will be enqueued into _vpnServiceTaskQueue and VPN will be disconnecting 
            // before connecting to a list of servers
            await _vpnServiceTaskQueue.Enqueue(c => ConnectInternal(server, c));
        }

        private async Task ConnectInternal(ServerDetails serverDetails, System.Threading.CancellationToken cancellationToken)
        {
            // A task cancelled while it is still queued skips the connect.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            _log.Info($"Will try to connect to {serverDetails.ConnectionAttempt.ConnectAttemptId}:{serverDetails.ConnectionAttempt.Hostname} ({serverDetails.ConnectionAttempt.VpnProtocol})");
            await _serverVpn.Connect(serverDetails);
        }

        private void OnErrorOccurred(object sender, VpnErrorEventArgs e)
        {
            // IP addresses are hidden before the message is logged; every error is logged,
            // including those that are not forwarded.
            _log.Info($"Got VpnError {e.VpnError}: {e.ErrorMsg.HideIpAddresses()} ({e.ErrorCode}): {e.Server}");
            // Errors are forwarded only while a walk is in progress and only for the current
            // attempt; errors from older attempts only reach the log.
            if (!_vpnRetryQueue.IsEmpty && IsCurrentConnectionAttempt(e.Server))
            {
                ErrorOccurred?.Invoke(sender, e);
            }
        }

        private void OnStateChanged(object sender, VpnStateEventArgs e)
        {
            lock (_lockObject)
            {
                // With an empty queue, for example after Disconnect, events skip retry handling
                // and are recorded and forwarded as they arrive.
                if (!_vpnRetryQueue.IsEmpty)
                {
                    switch (e.ConnectionState)
                    {
                        case VpnState.Connected:
                            // A Connected state for the current attempt resets the retry queue for
                            // the same gateway, so a later drop is handled by a walk for that
                            // gateway.
                            if (IsCurrentConnectionAttempt(e.Server))
                            {
                                //success
                                _vpnRetryQueue.ResetWithSameGateway();
                            }

                            break;

                        case VpnState.Disconnected:
                            // A Disconnected state from an older attempt returns early: it neither
                            // updates _lastState nor reaches listeners.
                            if (!IsCurrentConnectionAttempt(e.Server))
                            {
                                _log.Warn($"Got ignorable VpnState {e.ConnectionState} ({e.InternalStateName}): {e.Server}");
                                return;
                            }

                            // When a reconnect is scheduled, this Disconnected state is swallowed
                            // and listeners see the emulated Connecting state instead; when no
                            // server is left, it falls through and is forwarded.
                            if (TryReconnect(e))
                            {
                                return;
                            }

                            break;
                    }
                }

                _lastState = e;
            }

            // Raised after the lock is released.
            StateChanged?.Invoke(sender, e);
        }

        private bool IsCurrentConnectionAttempt(Option<ConnectionAttemptInfo> connectionAttempt)
        {
            // C# locks are reentrant on the same thread, so calls from OnStateChanged and
            // TryReconnect, which already hold the lock, do not block. Callers check IsEmpty
            // first.
            lock (_lockObject)
            {
                return connectionAttempt.HasValue && connectionAttempt.Value.IsSameConnectionAttempt(_vpnRetryQueue.Current.ConnectionAttempt);
            }
        }

        private bool TryReconnect(VpnStateEventArgs e)
        {
            // The analytics entry is written before the method decides whether another server is
            // left.
            if (e.Server.HasValue)
            {
                _analytics.Log(new VpnUnknownDisconnect(e.Server.Value));
            }

            lock (_lockObject)
            {
                ServerDetails serverToReconnect;
                try
                {
                    // A FailedToChooseServerException ends the walk, and returning false lets the
                    // Disconnected state through.
                    _vpnRetryQueue.MoveNext();
                }
                catch (FailedToChooseServerException ex)
                {
                    _log.Error("Will not reconnect", ex);
                    return false;
                }

                serverToReconnect = _vpnRetryQueue.Current;
                // The enqueued task is not awaited, so this method returns before the reconnect
                // runs; its continuation only logs when the queue cancels the task.
                _vpnServiceTaskQueue.Enqueue(async c =>
                    {
                        // The emulated state is stored as _lastState even if the task then stops
                        // on cancellation, so a gateway update can still republish it.
                        var emulatedState = new VpnStateEventArgs(VpnState.Connecting, serverToReconnect.ConnectionAttempt);
                        lock (_lockObject)
                        {
                            _lastState = emulatedState;
                        }

                        if (c.IsCancellationRequested)
                        {
                            return;
                        }

                        _log.Info("Emulating Connecting state and trying to reconnect to " + serverToReconnect.ConnectionAttempt.Hostname);
                        StateChanged?.Invoke(this, emulatedState);
                        //No lock, because nothing should be right after Connect in this task
                        try
                        {
                            // Once past the cancellation check, the reconnect ignores the queue's
                            // token, and any DomainException from it is dropped.
                            await ConnectInternal(serverToReconnect, default);
                        }
                        catch (DomainException)
                        {
                        }
                    })
                    .ContinueWith(_ => _log.Info("Reconnect was cancelled"), TaskContinuationOptions.OnlyOnCanceled);
            }

            _log.Info("Scheduled reconnect, will filter this disconnected state.");
            return true;
        }
    }
}
