/*
 * Requests an automatic VPN connection through the shared IAutomaticConnection when the current
 * Wi-Fi network is judged untrusted, Wi-Fi auto-connect is on, the user is logged in and the VPN
 * service is active. Every Wi-Fi status change, setting change and login re-checks the condition.
 * A service change re-checks it only when the service becomes active. Logout clears the login,
 * service and trust state.
 */
#nullable enable
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.WiFi.TrustEvaluation;

namespace CalsaTra.Domain.AutoConnect
{
    public class WiFiAutoConnect : IListen<UserLoggedOutEvent>, IListen<UserLoggedInEvent>, IListen<IsWiFiAutoConnectEnabledChangedEvent>,
        IListen<CurrentWiFiStatusChangedEvent>, IListen<UserServicesChangedEvent>
    {
        private readonly IAutomaticConnection _automaticConnection;

        /// <summary>
        /// Null means the trust of the current network is unknown, which never triggers a
        /// connection; only an explicit false does.
        /// </summary>
        private bool? _isCurrentWiFiTrusted;
        private bool _isWiFiAutoConnectEnabled;
        private bool _isVpnServiceActive;
        private bool _isUserLoggedIn;


        public WiFiAutoConnect(IAutomaticConnection automaticConnection)
        {
            _automaticConnection = automaticConnection;
            ResetState();
        }

        public Task Handle(UserLoggedOutEvent e) => DalnoTro.Utils.SyncTask.Run(ResetState);

        public async Task Handle(CurrentWiFiStatusChangedEvent e)
        {
            _isCurrentWiFiTrusted = e.IsTrusted;
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(IsWiFiAutoConnectEnabledChangedEvent e)
        {
            // A missing setting value counts as disabled.
            _isWiFiAutoConnectEnabled = e.NewValue.IfNull(false);
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            var shouldAutoConnect = e.IsVpnServiceActive && !_isVpnServiceActive;
            _isVpnServiceActive = e.IsVpnServiceActive;
            if (shouldAutoConnect)
            {
                await WiFiAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(UserLoggedInEvent e)
        {
            _isUserLoggedIn = true;
            await WiFiAutoConnectIfCorrectState();
        }

        private void ResetState()
        {
            _isVpnServiceActive = false;
            _isUserLoggedIn = false;
            // Set back to unknown so a trust result from before logout cannot trigger a connection
            // after the next login.
            _isCurrentWiFiTrusted = null;
        }

        private async Task WiFiAutoConnectIfCorrectState()
        {
            if (_isVpnServiceActive && _isWiFiAutoConnectEnabled && _isUserLoggedIn && _isCurrentWiFiTrusted == false) {
                await _automaticConnection.EnsureConnection();
            }
        }
    }
}
