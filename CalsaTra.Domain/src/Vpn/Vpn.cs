/*
 * Turns connect and disconnect requests into calls on a state proxy and the kill switch, guarded
 * by state that arrives through events. Handlers for user services, gateways, the protocol setting
 * and the kill-switch setting each store a value that Connect and the other handlers read later.
 * Connect resolves a gateway id against the latest gateway dictionary, then starts the proxy
 * connect and the kill-switch setting together. Disconnect stops both, and shutdown runs
 * Disconnect.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.KillSwitch;
using CalsaTra.Domain.Settings.KillSwitch;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Domain.VpnStatus;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Each listener interface gets a handler below, and any of them can run before or after
    /// Connect, so every field may still hold its initial value when Connect is called.
    /// </summary>
    public class Vpn : IVpn, IActOnShutDown, IInitAsync,
        IListen<UserLoggedOutEvent>,
        IListen<UserServicesChangedEvent>,
        IListen<GatewaysChangedEvent>,
        IListen<VpnProtocolSettingChangedEvent>,
        IListen<IsKillSwitchEnabledChangedEvent>
    {
        private readonly ILog _log;
        private readonly IAnalytics _analytics;
        private readonly IEvents _events;
        private readonly ICurrentConnection _currentConnection;
        private readonly IKillSwitch _killSwitch;
        private readonly VpnStateEventsProxy _vpnStateProxy;

        /// <summary>
        /// Set when a connect is requested and cleared on disconnect, before the connection itself
        /// reports anything, so a kill-switch change can take effect during a connect that is still
        /// in progress.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// False until a UserServicesChangedEvent reports the service active; while false, Connect
        /// returns without logging anything.
        /// </summary>
        private bool _isVpnServiceActive;
        /// <summary>
        /// Null until the first protocol setting event arrives; Connect reads it only for the
        /// analytics entry.
        /// </summary>
        private VpnProtocolSettingSelection? _vpnProtocolSetting;
        /// <summary>
        /// Null means no kill-switch setting has arrived yet, and ApplyKillSwitchSetting then
        /// leaves the kill switch untouched.
        /// </summary>
        private bool? _isKillSwitchEnabled;
        /// <summary>
        /// Latest gateway dictionary, null until the first GatewaysChangedEvent arrives.
        /// </summary>
        private DictionaryWithFallback<Gateway> _gateways;

        public Vpn(ILog log,
            IAnalytics analytics,
            IEvents events,
            IKillSwitch killSwitch,
            ICurrentConnection currentConnection,
            VpnReconnect vpnReconnect)
        {
            _log = log;
            _analytics = analytics;
            _events = events;
            _currentConnection = currentConnection;
            _killSwitch = killSwitch;
            _vpnStateProxy = new VpnStateEventsProxy(log, analytics, events, vpnReconnect);
        }

        public async Task Connect(string gatewayId)
        {
            if (!_isVpnServiceActive)
            {
                return;
            }

            // An id missing from the dictionary leaves gateway null, and the else branch logs the
            // failure.
            var gatewayOption = _gateways?.GetById(gatewayId);
            Gateway gateway = gatewayOption.HasValue ? (Gateway)gatewayOption.Value : null;
            if (gateway != null)
            {
                try
                {
                    // GetValueOrDefault records the enum's default value when no protocol setting
                    // has arrived yet.
                    _analytics.Log(new VpnConnect(gateway, _vpnProtocolSetting.GetValueOrDefault()));
                    // Set before the await so that a kill-switch event handled during the connect
                    // is applied and not skipped.
                    _isActive = true;
                    // The two tasks run concurrently; a DomainException or a cancellation from
                    // either one ends up in the handlers below.
                    await Task.WhenAll(
                        _vpnStateProxy.Connect(gateway),
                        ApplyKillSwitchSetting());
                }
                catch (DomainException e)
                {
                    // A DomainException is published as an event and not rethrown, so the caller's
                    // task completes normally.
                    _events.PublishAndForget(new VpnConnectExceptionEvent(gateway, e));
                }
                catch (OperationCanceledException)
                {
                    _log.Info("Connect was cancelled");
                }
            }
            else
            {
                _log.Error($"Connect failed. Gateway {gatewayId} not found");
            }
        }

        public async Task Disconnect()
        {
            try
            {
                // ActiveInfo is null when nothing is connected; no analytics entry is written
                // then, but the disconnect still runs.
                if (_currentConnection.ActiveInfo != null)
                {
                    _analytics.Log(new VpnDisconnect(_currentConnection.ActiveInfo));
                }

                _isActive = false;
                // The kill switch is disabled on this path whatever its setting is.
                await Task.WhenAll(
                    _vpnStateProxy.Disconnect(),
                    _killSwitch.Disable());
            }
            catch (DomainException e)
            {
                _events.PublishAndForget(new VpnDisconnectExceptionEvent(e));
            }
            catch (OperationCanceledException)
            {
                _log.Info("Disconnect was cancelled");
            }
        }

        public bool InitMustBeAwaitedBeforeAppStart => _vpnStateProxy.InitMustBeAwaitedBeforeShowingApp;

        public Task Init()
        {
            return _vpnStateProxy.Init();
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return _vpnStateProxy.Handle(e);
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            // Losing the service while connected forces a disconnect; regaining the service does
            // not reconnect.
            _isVpnServiceActive = e.IsVpnServiceActive;
            if (!_isVpnServiceActive && _currentConnection.IsActive)
            {
                await Disconnect();
            }
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            _gateways = e.GatewaysDictionary;
            // If the active connection's gateway is missing from the update, disconnect first; the
            // proxy receives the event either way.
            if (_currentConnection.IsActive)
            {
                var gateway = e.GatewaysDictionary.GetById(_currentConnection.ActiveInfo?.GatewayId);
                if (!gateway.HasValue)
                {
                    await Disconnect();
                }
            }

            await _vpnStateProxy.Handle(e);
        }

        public async Task Handle(IsKillSwitchEnabledChangedEvent e)
        {
            // The value is stored even when it cannot be applied now, so the next Connect applies
            // it.
            _isKillSwitchEnabled = e.NewValue.ToNullable();
            // && binds tighter than ||, so this skips when the service is inactive, or when there
            // is neither an active connection nor a requested connect. Example: service active, no
            // connection yet, Connect has just set _isActive, so the change is applied.
            if (!_isVpnServiceActive || !_currentConnection.IsActive && !_isActive)
            {
                return;
            }

            await ApplyKillSwitchSetting();
        }

        public Task Handle(VpnProtocolSettingChangedEvent e)
        {
            // Only stores the value; an existing connection is not changed.
            return SyncTask.Run(() => _vpnProtocolSetting = e.NewValue.ToNullable());
        }

        /// <summary>
        /// Disconnecting on shutdown also disables the kill switch.
        /// </summary>
        public Task Act()
        {
            return Disconnect();
        }

        private async Task ApplyKillSwitchSetting()
        {
            // Enable and Disable are awaited, so their failures reach the caller, either Connect
            // or the kill-switch handler.
            if (_isKillSwitchEnabled == null)
            {
                return;
            }

            if (_isKillSwitchEnabled.Value)
            {
                await _killSwitch.Enable();
            }
            else
            {
                await _killSwitch.Disable();
            }
        }

        /// <summary>
        /// Server-level VPN contract: connect to one server, disconnect, query the state, and raise
        /// state and error events. VpnReconnect calls it and subscribes to both events.
        /// </summary>
        public interface IServerVpn
        {
            Task Connect(ServerDetails serverDetails);

            Task Disconnect();

            Task<VpnStateEventArgs> GetCurrentState();

            event EventHandler<VpnStateEventArgs> StateChanged;

            event EventHandler<VpnErrorEventArgs> ErrorOccurred;
        }
    }
}
