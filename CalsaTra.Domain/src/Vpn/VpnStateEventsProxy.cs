using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Sits between the reconnect logic and the event bus: turns its state and error callbacks into
    /// published events, drops repeated states, and at startup reconnects or disconnects an
    /// existing tunnel once the gateways are known.
    /// </summary>
    internal class VpnStateEventsProxy
    {
        private readonly ILog _log;
        private readonly IAnalytics _analytics;
        private readonly IEvents _events;
        private readonly VpnReconnect _vpnReconnect;
        /// <summary>
        /// Replaced wholesale on logout and on each gateways change; an empty dictionary means
        /// gateways are not known yet, so fixing the initial state waits for them.
        /// </summary>
        private DictionaryWithFallback<Gateway> _gatewaysDictionary = new DictionaryWithFallback<Gateway>();
        private VpnStateChangedEvent _lastPublishedVpnStateChangedEvent;
        /// <summary>
        /// State found at startup that is not Disconnected; cleared by any explicit Connect or
        /// Disconnect so a later gateways change cannot act on it again.
        /// </summary>
        private VpnStateEventArgs _vpnStateThatNeedsFixing;

        public VpnStateEventsProxy(ILog log,
            IAnalytics analytics,
            IEvents events,
            VpnReconnect vpnReconnect)
        {
            _log = log;
            _analytics = analytics;
            _events = events;
            _vpnReconnect = vpnReconnect;

            _vpnReconnect.StateChanged += OnStateChanged;
            _vpnReconnect.ErrorOccurred += OnErrorOccurred;
        }

        /// <summary>
        /// A fresh empty dictionary makes a later startup fix wait for the next gateways list
        /// instead of using the logged-out user's gateways.
        /// </summary>
        public Task Handle(UserLoggedOutEvent _) =>
            SyncTask.Run(() => _gatewaysDictionary = new DictionaryWithFallback<Gateway>());

        public bool InitMustBeAwaitedBeforeShowingApp => false;

        /// <summary>
        /// Disconnected at startup is published at once; any other state is kept until gateways are
        /// known, either now or on the next gateways change.
        /// </summary>
        public async Task Init()
        {
            try
            {
                var vpnState = await _vpnReconnect.GetCurrentState();
                if (vpnState.ConnectionState == VpnState.Disconnected)
                {
                    PublishDisconnected();
                    return;
                }

                _vpnStateThatNeedsFixing = vpnState;
                if (!_gatewaysDictionary.IsEmpty)
                {
                    await FixInitialVpnState();
                }
            }
            catch (DomainException)
            {
                // A domain failure while reading or fixing the state is shown as Disconnected so
                // the app does not stay in an unknown state.
                PublishDisconnected();
            }
            catch (OperationCanceledException oce)
            {
                _log.Warn("(Dis)Connect from FixInitialVpnState was cancelled", oce);
            }
        }

        private async Task FixInitialVpnState()
        {
            if (_vpnStateThatNeedsFixing == null)
            {
                return;
            }

            // The gateway is looked up by the id in the running attempt; if it is not in the
            // current list, the tunnel is dropped rather than left pointing to an unknown gateway.
            var gateway = GetGateway(_vpnStateThatNeedsFixing.Server);
            if (gateway.HasValue)
            {
                await Connect(gateway.Value);
            }
            else
            {
                await Disconnect();
            }
        }

        public async Task Connect(Gateway gateway)
        {
            // Cleared first so a gateways change arriving during the connect does not start a
            // second fix.
            _vpnStateThatNeedsFixing = null;

            // Connecting is published before any server is chosen, so the attempt info holds only
            // gateway fields, attempt id 0 and placeholder server values.
            PublishStateChanged(new VpnStateChangedEvent(VpnState.Connecting,
                (Option<ConnectionAttemptInfo>)new ConnectionAttemptInfo(0,
                    gateway.Identifier,
                    gateway.Type,
                    gateway.Name,
                    System.Net.IPAddress.Any,
                    VpnTechnology.Unknown,
                    string.Empty,
                    Option<System.Net.IPAddress>.None,
                    Array.Empty<Route>(),
                    null,
                    false)));

            await _vpnReconnect.Connect(gateway);
        }

        public async Task Disconnect()
        {
            // This ensures that will not perform Connect from Init.
            _vpnStateThatNeedsFixing = null;

            PublishDisconnected();
            await _vpnReconnect.Disconnect();
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            // The dictionary must be set before the fix runs, since the fix looks up the gateway
            // in it.
            _gatewaysDictionary = e.GatewaysDictionary;
            await FixInitialVpnState();
            await _vpnReconnect.Handle(e);
        }

        private void OnStateChanged(object _, VpnStateEventArgs e)
        {
            _log.Info($"Got VpnState: {e.ConnectionState} ({e.InternalStateName}): {e.Server}");

            // Read once so the compare-exchange below only stores if no other publish replaced it
            // in between; a lost race skips publishing this state.
            var previous = _lastPublishedVpnStateChangedEvent;
            // On OpenVpnWrapper(AsyncTcpClient) there is a millisecond delay between
            // disconnect and connect and we receive Disconnected state between them.
            // Use IsSameAsLastOne to filter out only those or other duplicated states
            if (IsSameAsLastOne(e, previous))
            {
                return;
            }

            var changedEvent = new VpnStateChangedEvent(e.ConnectionState, e.Server);
            var expectedPrevious = Interlocked.CompareExchange(ref _lastPublishedVpnStateChangedEvent, changedEvent, previous);
            if (ReferenceEquals(expectedPrevious, previous))
            {
                // Publish is kind of asynchronous - it does not wait to actually
                // publish event to subscribers but instead start a new Task
                // wrapping that. It's important since the state change may
                // happen on the same thread where subscribers listen for
                // events (i.e. UI thread) and waiting for their reaction could
                // result in a deadlock.
                _events.PublishAndForget(changedEvent);
                LogVpnState(e);
            }
        }

        private void LogVpnState(VpnStateEventArgs e)
        {
            if (!e.Server.HasValue)
            {
                return;
            }

            switch (e.ConnectionState)
            {
                case VpnState.Connecting: _analytics.Log(new VpnConnecting(e.Server.Value)); break;
                case VpnState.Connected: _analytics.Log(new VpnConnected(e.Server.Value)); break;
            }
        }

        private void OnErrorOccurred(object _, VpnErrorEventArgs e)
        {
            // Publish is kind of asynchronous - it does not wait to actually
            // publish event to subscribers but instead start a new Task
            // wrapping that. It's important since the error may
            // happen on the same thread where subscribers listen for
            // events (i.e. UI thread) and waiting for their reaction could
            // result in a deadlock.
            switch (e.VpnError)
            {
                case VpnError.AuthenticationError:
                    _events.PublishAndForget(new VpnAuthenticationErrorOccurredEvent(e.Server));
                    break;
                case VpnError.CertificateMissingInSystem:
                    _events.PublishAndForget(new VpnCertificateErrorOccurredEvent(e.Server));
                    break;
                default:
                    _events.PublishAndForget(new VpnOtherErrorOccurredEvent(e.Server, e.ErrorCode, e.ErrorMsg));
                    break;
            }
        }

        /// <summary>
        /// Also records the event as last published, so a matching callback state that follows is
        /// dropped as a duplicate.
        /// </summary>
        private void PublishStateChanged(VpnStateChangedEvent e) => _events.PublishAndForget(_lastPublishedVpnStateChangedEvent = e);

        private void PublishDisconnected() => PublishStateChanged(new VpnStateChangedEvent(VpnState.Disconnected,
            Option<ConnectionAttemptInfo>.None));

        private Option<Gateway> GetGateway(Option<ConnectionAttemptInfo> connectionAttempt)
        {
            return connectionAttempt.HasValue
                ? _gatewaysDictionary.GetById(connectionAttempt.Value.GatewayId)
                : Option<Gateway>.None;
        }
        
        /// <summary>
        /// Null last event never matches; the info must be equal in every field, including attempt
        /// id, so a new attempt to the same server still publishes.
        /// </summary>
        private static bool IsSameAsLastOne(VpnStateEventArgs e, VpnStateChangedEvent lastPublishedEvent) =>
            lastPublishedEvent?.State == e.ConnectionState && lastPublishedEvent.ConnectionInfo.Equals(e.Server);
    }
}
