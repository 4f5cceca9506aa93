/*
 * Turns VPN state changes into OS notifications while the main window is not visible. A second
 * event keeps a local copy of the user's notification setting, which starts out false, so nothing
 * is shown until that event has arrived. The disconnected, connecting and connected states each
 * get their own message, title and icon, with the connection's display name as the format
 * parameter.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Settings.VpnNotifications;
using CalsaTra.Domain2.VpnStatus;
using CalsaTra.Domain2.Vpn.Models;
using CalsaTra.Main;
using DalnoTro.Utils;
using CalsaTra.OsNotifications;

namespace CalsaTra.Dialogs.EventsHandlers
{
    public class VpnStateNotifyHandler : IListen<VpnStateNotifyEvent>, IListen<AreVpnNotificationsEnabledChangedEvent>
    {
        private readonly IOsNotifications _notification;
        private readonly IMainWindow _mainWindow;
        /// <summary>
        /// Written only by the settings event handler and read on each state change.
        /// </summary>
        private bool _areVpnNotificationsEnabled;

        public VpnStateNotifyHandler(IOsNotifications notification, IMainWindow mainWindow)
        {
            _notification = notification;
            _mainWindow = mainWindow;
        }

        public Task Handle(VpnStateNotifyEvent e)
        {
            return SyncTask.Run(() =>
            {
                // A visible main window suppresses the notification even when the setting is on.
                if (!_areVpnNotificationsEnabled || _mainWindow.IsVisible)
                {
                    return;
                }

                // Without connection info the name is empty, so the message's placeholder is
                // filled with nothing.
                var connectionName = e.VpnStateChangedEvent.ConnectionInfo.HasValue
                    ? e.VpnStateChangedEvent.ConnectionInfo.Value.DisplayName
                    : string.Empty;

                // States other than these three leave the switch without a notification.
                switch (e.VpnStateChangedEvent.State)
                {
                    case VpnState.Disconnected:
                        _notification.Show(
                            () => Resources.Texts.NotificationDisconnectedMessage,
                            title: () => Resources.Texts.NotificationDisconnectedTitle,
                            messageStringFormatParams: new object[] { connectionName },
                            customIconRelativePath: "/CalsaTra;component/Styles/LogoIcons/logo-disconnected.ico");
                        break;

                    case VpnState.Connecting:
                        _notification.Show(
                            () => Resources.Texts.NotificationConnectingMessage,
                            title: () => Resources.Texts.NotificationConnectingTitle,
                            messageStringFormatParams: new object[] { connectionName },
                            customIconRelativePath: "/CalsaTra;component/Styles/LogoIcons/logo-connecting.ico");
                        break;

                    case VpnState.Connected:
                        _notification.Show(
                            () => Resources.Texts.NotificationConnectedMessage,
                            title: () => Resources.Texts.NotificationConnectedTitle,
                            messageStringFormatParams: new object[] { connectionName },
                            customIconRelativePath: "/CalsaTra;component/Styles/LogoIcons/logo-connected.ico");
                        break;
                }
            });
        }

        public Task Handle(AreVpnNotificationsEnabledChangedEvent e)
        {
            return SyncTask.Run(() => _areVpnNotificationsEnabled = e.NewValue.IfNull(false));
        }
    }
}
