/*
 * Requests an automatic VPN connection once three conditions hold: the app-start auto-connect
 * setting is enabled, the user is logged in and the VPN service is active. Whichever of these
 * events arrives last triggers it. Each handler records its piece of state and then checks all
 * three conditions, and logout clears all of it.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.AutoConnect
{
    public class AppStartAutoConnectHandler :
        IListen<UserLoggedOutEvent>,
        IListen<UserLoggedInEvent>,
        IListen<IsAppStartAutoConnectEnabledChangedEvent>,
        IListen<UserServicesChangedEvent>
    {
        private readonly IAutomaticConnection _automaticConnection;
        /// <summary>
        /// Null until the setting is first read after construction or logout. That first read is
        /// the only setting event that can trigger a connect; later setting changes are just
        /// recorded.
        /// </summary>
        private bool? _isAppAutoConnectEnabled;
        private bool _isVpnServiceActive;
        private bool _isUserLoggedIn;

        public AppStartAutoConnectHandler(IAutomaticConnection automaticConnection)
        {
            ResetState();

            _automaticConnection = automaticConnection;
        }

        public Task Handle(UserLoggedOutEvent a)
        {
            return SyncTask.Run(ResetState);
        }

        public async Task Handle(IsAppStartAutoConnectEnabledChangedEvent e)
        {
            var isFirstTimeRead = !_isAppAutoConnectEnabled.HasValue;
            _isAppAutoConnectEnabled = e.NewValue;

            if (isFirstTimeRead)
            {
                await AppAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            // True only on an inactive-to-active transition, so repeated active notices don't
            // reconnect. For example, false then true triggers a check, while true then true
            // doesn't.
            var isFirstExecution = e.IsVpnServiceActive && !_isVpnServiceActive;
            _isVpnServiceActive = e.IsVpnServiceActive;

            if (isFirstExecution)
            {
                await AppAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(UserLoggedInEvent e)
        {
            _isUserLoggedIn = true;
            await AppAutoConnectIfCorrectState();
        }

        private void ResetState()
        {
            _isAppAutoConnectEnabled = default;
            _isVpnServiceActive = false;
            _isUserLoggedIn = false;
        }

        private async Task AppAutoConnectIfCorrectState()
        {
            if (_isAppAutoConnectEnabled == true && _isVpnServiceActive && _isUserLoggedIn)
            {
                await _automaticConnection.EnsureConnection();
            }
        }
    }
}
