/*
 * Requests an automatic VPN connection through the shared IAutomaticConnection when the app starts
 * or the login state changes. The request goes out only while the user is logged in, the VPN
 * service is active and the app-start auto-connect setting is true. Each event handler updates its
 * own flag and then re-checks the combined condition in AppAutoConnectIfCorrectState. Logout
 * clears the login and service flags but keeps the setting as it was last received.
 */
#nullable enable
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.AutoConnect
{
    public class AppStartAutoConnect : IListen<UserLoggedOutEvent>, IListen<UserLoggedInEvent>, IListen<IsAppStartAutoConnectEnabledChangedEvent>, IListen<UserServicesChangedEvent>, IListen<AppStartedEvent>
    {
        private readonly IAutomaticConnection _automaticConnection;

        /// <summary>
        /// Null until the first setting event arrives, and that first event is the only setting
        /// change that re-checks the condition.
        /// </summary>
        private bool? _isAppAutoConnectEnabled;
        private bool _isVpnServiceActive;
        private bool _isUserLoggedIn;

        public AppStartAutoConnect(IAutomaticConnection automaticConnection)
        {
            ResetState();
            _automaticConnection = automaticConnection;
        }

        public Task Handle(UserLoggedOutEvent e) => SyncTask.Run(ResetState);

        public async Task Handle(IsAppStartAutoConnectEnabledChangedEvent e)
        {
            // Later changes of the setting only update the flag, so turning it on mid-session does
            // not connect.
            var isFirstEvent = !_isAppAutoConnectEnabled.HasValue;
            _isAppAutoConnectEnabled = e.NewValue.ToNullable();
            if (isFirstEvent)
            {
                await AppAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(UserServicesChangedEvent e)
        {
            // Only the change from inactive to active triggers a check; after that, further events
            // reporting an active service do nothing.
            var shouldAutoConnect = e.IsVpnServiceActive && !_isVpnServiceActive;
            _isVpnServiceActive = e.IsVpnServiceActive;
            if (shouldAutoConnect) {
                await AppAutoConnectIfCorrectState();
            }
        }

        public async Task Handle(UserLoggedInEvent e)
        {
            _isUserLoggedIn = true;
            await AppAutoConnectIfCorrectState();
        }
        
        public Task Handle(AppStartedEvent e) => AppAutoConnectIfCorrectState();

        private void ResetState()
        {
            _isVpnServiceActive = false;
            _isUserLoggedIn = false;
        }

        private async Task AppAutoConnectIfCorrectState()
        {
            if (_isVpnServiceActive && _isAppAutoConnectEnabled == true && _isUserLoggedIn) {
                await _automaticConnection.EnsureConnection();
            }
        }
    }
}
