/*
 * Keeps the last VPN state and whether an update is ready, both set from bus events, and derives
 * the tray picture and tooltip from them. Each handler updates its field and then raises change
 * notices for both derived properties, since either value affects both. Until the first events
 * arrive, the state is disconnected with no update ready.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.Updates;
using CalsaTra.Domain2.Vpn.Events;
using CalsaTra.Domain2.Vpn.Models;
using CalsaTra.General.Screens;
using CalsaTra.Resources;
using CalsaTra.Styles.LogoIcons;

namespace CalsaTra.TrayIcon
{
    /// <summary>
    /// Tray icon whose picture and tooltip follow the VPN state and a pending update; its view is
    /// also the one OS notifications are shown from.
    /// </summary>
    public class TrayIconViewModel :
        B2BScreen,
        IListen<VpnStateChangedEvent>,
        IListen<UpdateAvailableEventBase>,
        IListen<NoUpdatesEvent>
    {
        /// <summary>
        /// Prefix of a WPF pack URI for resources in the application assembly; the logo paths are
        /// appended to it.
        /// </summary>
        private const string PackUriPrefix = "pack://application:,,,";

        private VpnState _vpnState = VpnState.Disconnected;
        private bool _isUpdateReady;

        public TrayIconViewModel(IEvents events, ILog log, IAnalytics analytics)
            : base(events, log, analytics)
        {
        }

        /// <summary>
        /// Any state other than connected or connecting, including states the switch does not name,
        /// uses the disconnected picture.
        /// </summary>
        public string IconSource => PackUriPrefix + (_vpnState switch
        {
            VpnState.Connected => _isUpdateReady ? LogoIconsPaths.ConnectedUpdateReady : LogoIconsPaths.Connected,
            VpnState.Connecting => _isUpdateReady ? LogoIconsPaths.ConnectingUpdateReady : LogoIconsPaths.Connecting,
            _ => _isUpdateReady ? LogoIconsPaths.DisconnectedUpdateReady : LogoIconsPaths.Disconnected
        });

        public string ToolTipText
        {
            get
            {
                var state = _vpnState switch
                {
                    VpnState.Connected => Texts.TrayTooltipStateConnected,
                    VpnState.Connecting => Texts.TrayTooltipStateConnecting,
                    _ => Texts.TrayTooltipStateDisconnected
                };

                // For example, with an update ready while connecting, the connecting text fills
                // the format and the update suffix is appended.
                return string.Format(Texts.TrayTooltipFormat, state) + (_isUpdateReady ? Texts.TrayTooltipUpdateAvailableSuffix : string.Empty);
            }
        }

        public Task Handle(VpnStateChangedEvent e) => SyncTask.Run(() =>
        {
            _vpnState = e.State;
            NotifyIconChanged();
        });

        /// <summary>
        /// The flag is set by an update-available event and cleared only by NoUpdatesEvent.
        /// </summary>
        public Task Handle(UpdateAvailableEventBase e) => SyncTask.Run(() =>
        {
            _isUpdateReady = true;
            NotifyIconChanged();
        });

        public Task Handle(NoUpdatesEvent e) => SyncTask.Run(() =>
        {
            _isUpdateReady = false;
            NotifyIconChanged();
        });

        private void NotifyIconChanged()
        {
            NotifyOfPropertyChange(nameof(IconSource));
            NotifyOfPropertyChange(nameof(ToolTipText));
        }
    }
}
