/*
 * Connects the VPN to a resolved gateway for the auto-connect triggers, and defers the attempt
 * until the inputs it needs have arrived. EnsureConnection either connects at once or sets a
 * pending flag. The gateway-list and gateway-selection events then replay a pending attempt as
 * soon as a gateway can be resolved. ConnectInternal also waits for the protocol setting, which
 * VpnProtocolSettingChangedEvent supplies by completing a shared TaskCompletionSource.
 */
#nullable enable
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.VpnStatus;

namespace CalsaTra.Domain.AutoConnect
{
    public class AutomaticConnection : IAutomaticConnection, IListen<GatewaysChangedEvent>,
        IListen<AutoConnectToGatewayChangedEvent>, IListen<UserLoggedOutEvent>, IListen<VpnProtocolSettingChangedEvent>
    {
        private readonly ICurrentConnection _currentConnection;
        private readonly IVpn _vpn;
        private readonly IAnalytics _analytics;
        private readonly ILog _log;
        
        /// <summary>
        /// An outer None means the gateway setting has not been received yet, so no gateway
        /// resolves. An inner None means there is no explicit choice, which falls back to
        /// _defaultGateway.
        /// </summary>
        private Option<Option<Gateway>> _selectedGateway;
        private Option<Gateway> _defaultGateway;
        private bool _hasPendingConnect;
        private VpnProtocolSettingSelection? _vpnProtocolSetting;
        /// <summary>
        /// Shared by every ConnectInternal call that is waiting at the same time; null when nothing
        /// is waiting.
        /// </summary>
        private TaskCompletionSource<Void> _waitingForVpnProtocolSetting = null!;

        public AutomaticConnection(ICurrentConnection currentConnection, IVpn vpn, IAnalytics analytics, ILog log)
        {
            _currentConnection = currentConnection;
            _vpn = vpn;
            _analytics = analytics;
            _log = log;
        }

        // Will return none if there is no need to start auto connect at all
        private Option<Gateway> CalculatedAutoConnectGateway =>
            _selectedGateway switch {
                {HasValue: true} => _selectedGateway.Value switch {
                    {HasValue: false} => _defaultGateway,
                    var gateway => gateway,
                },

                _ => Option<Gateway>.None
            };

        public async Task EnsureConnection() {
            if (_currentConnection.IsActive) {
                return;
            }

            if (CalculatedAutoConnectGateway is {HasValue: true, Value: var gateway}) {
                await ConnectInternal(gateway);
            }
            else {
                // Kept so that the next gateway-list or gateway-selection event that makes a
                // gateway resolvable performs the connect.
                _hasPendingConnect = true;
            }
        }

        public async Task Handle(GatewaysChangedEvent e)
        {
            // The list is ordered by distance, so this takes the nearest private gateway and falls
            // back to the nearest shared one.
            _defaultGateway = e.GatewaysOrderedByDistance
                .FirstOrDefault(x => x.Type == GatewayType.Private) ??
                              e.GatewaysOrderedByDistance
                                  .FirstOrDefault(x => x.Type == GatewayType.Shared);
            
            // Without a pending request, a changed gateway list never starts a connection on its
            // own.
            if (CalculatedAutoConnectGateway is {HasValue: true, Value: var gateway } && _hasPendingConnect) {
                await ConnectInternal(gateway);
            }
        }

        public async Task Handle(AutoConnectToGatewayChangedEvent e)
        {
            _selectedGateway = e.NewValue;

            if (CalculatedAutoConnectGateway is {HasValue: true, Value: var gateway } && _hasPendingConnect) {
                await ConnectInternal(gateway);
            }
        }

        /// <summary>
        /// The selected-gateway setting and the protocol setting survive logout; only the pending
        /// request and the default gateway are cleared.
        /// </summary>
        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(() => {
            _hasPendingConnect = false;
            _defaultGateway = Option<Gateway>.None;
        });

        public Task Handle(VpnProtocolSettingChangedEvent e) => SyncTask.Run(() => {
            _vpnProtocolSetting = e.NewValue.ToNullable();
            // Releases every ConnectInternal call now awaiting the setting, then drops the source
            // so a later wait gets a fresh one.
            _waitingForVpnProtocolSetting?.TrySetResult(Void.Singleton);
            _waitingForVpnProtocolSetting = null;
        });

        private async Task ConnectInternal(Gateway gateway) {
            if (!_vpnProtocolSetting.HasValue) {
                // The ??= operator makes concurrent callers share the existing wait instead of
                // replacing it.
                _waitingForVpnProtocolSetting ??= new TaskCompletionSource<Void>();
                await _waitingForVpnProtocolSetting.Task;
                // The wait also completes when the new setting value is None, and in that case the
                // attempt is dropped.
                if (!_vpnProtocolSetting.HasValue) {
                    _log.Error("Waiting for protocol setting was interrupted by logout. Connection attempt was canceled.");
                    return;
                }
            }

            // Cleared only once the protocol setting is known, so an attempt dropped above leaves
            // the request pending.
            _hasPendingConnect = false;
            // Checked again because the connection may have become active while this method was
            // awaiting.
            if (_currentConnection.IsActive) {
                return;
            }

            _analytics.Log(new VpnAutoConnect(gateway, _vpnProtocolSetting.Value));
            await _vpn.Connect(gateway.Identifier);
        }
    }
}
