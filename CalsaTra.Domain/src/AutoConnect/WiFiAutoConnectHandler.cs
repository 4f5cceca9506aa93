/*
 * Requests an automatic VPN connection when the device is on a Wi-Fi network that is not in the
 * trusted list. This requires Wi-Fi auto-connect to be enabled, the VPN service to be active and
 * the user to be logged in. Each event handler stores its piece of state and then re-runs the same
 * check. Logout clears the trusted list and the flags but keeps the last known SSID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Settings.TrustedNetworks;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.WiFi;

namespace CalsaTra.Domain.AutoConnect
{
    public class WiFiAutoConnectHandler :
        IListen<UserLoggedOutEvent>,
        IListen<UserLoggedInEvent>,
        IListen<AutoConnectTrustedNetworksChangedEvent>,
        IListen<IsWiFiAutoConnectEnabledChangedEvent>,
        IListen<WiFiChangedEvent>,
        IListen<UserServicesChangedEvent>
    {
        private readonly IAutomaticConnection _automaticConnection;
        private Option<string> _currentWiFiSsid;
        /// <summary>
        /// Null means the list hasn't been received since construction or logout, and a null list
        /// blocks auto-connect.
        /// </summary>
        private List<string> _trustedNetworks;
        private bool _isWiFiAutoConnectEnabled;
        private bool _isVpnServiceActive;
        private bool _isUserLoggedIn;

        public WiFiAutoConnectHandler(IAutomaticConnection automaticConnection)
        {
            ResetState();

            _automaticConnection = automaticConnection;
        }

        public Task Handle(UserLoggedOutEvent a)
        {
            return SyncTask.Run(ResetState);
        }

        public async Task Handle(AutoConnectTrustedNetworksChangedEvent e)
        {
            // True when the current network was trusted before and the new list drops it. For
            // example, old [A, B], new [B] and current A give Except = [A], which contains A.
            var shouldAutoConnect = _currentWiFiSsid.HasValue
                                    && _trustedNetworks != null
                                    && _trustedNetworks.Except(e.NewValue).Contains(_currentWiFiSsid.Value);

            // The first list after a reset also triggers a check, since earlier events could not
            // connect without a list.
            var isFirstExecution = _trustedNetworks == null;
            _trustedNetworks = e.NewValue;

            if (shouldAutoConnect || isFirstExecution)
            {
                await WiFiAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(IsWiFiAutoConnectEnabledChangedEvent e)
        {
            _isWiFiAutoConnectEnabled = e.NewValue;
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(WiFiChangedEvent e)
        {
            // The SSID is an Option; None stops any connect until a network is known.
            _currentWiFiSsid = e.Ssid;
            await WiFiAutoConnectIfCorrectState();
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            // Only the inactive-to-active transition triggers a check; other service updates just
            // record the flag.
            var isFirstExecution = e.IsVpnServiceActive && !_isVpnServiceActive;
            _isVpnServiceActive = e.IsVpnServiceActive;

            if (isFirstExecution)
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
            _trustedNetworks = null;
            _isWiFiAutoConnectEnabled = false;
            _isVpnServiceActive = false;
            _isUserLoggedIn = false;
        }

        private async Task WiFiAutoConnectIfCorrectState()
        {
            if (_isVpnServiceActive
                && _isWiFiAutoConnectEnabled
                && _currentWiFiSsid.HasValue
                && _trustedNetworks != null
                && !_trustedNetworks.Contains(_currentWiFiSsid.Value)
                && _isUserLoggedIn)
            {
                await _automaticConnection.EnsureConnection();
            }
        }
    }
}
