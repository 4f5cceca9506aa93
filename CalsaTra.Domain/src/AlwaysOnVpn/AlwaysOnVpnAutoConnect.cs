/*
 * Reacts to always-on VPN events by ensuring a VPN connection and switching on the app-start
 * auto-connect setting when always-on turns on. Both handlers share the last known enabled value:
 * state events overwrite it with their IsOn flag, and the enabled-changed handler compares against
 * it before storing the new value. The connection is requested before the setting is written, and
 * a DomainException from the write is logged rather than rethrown.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Domain.AutoConnect;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using System.Threading.Tasks;

namespace CalsaTra.Domain.AlwaysOnVpn
{
    public class AlwaysOnVpnAutoConnect : IListen<AlwaysOnVpnEnabledChangedEvent>, IListen<AlwaysOnVpnStateEventBase>
    {
        private readonly IIsAppStartAutoConnectEnabledSetting _autoConnectSetting;
        private readonly IAutomaticConnection _automaticConnection;
        private readonly ILog _log;

        /// <summary>
        /// Null until the first event with a value arrives; an event whose NewValue is null leaves
        /// it untouched.
        /// </summary>
        private bool? _lastReceivedEnabledValue;

        public AlwaysOnVpnAutoConnect(IIsAppStartAutoConnectEnabledSetting autoConnectSetting, IAutomaticConnection automaticConnection, ILog log)
        {
            _autoConnectSetting = autoConnectSetting;
            _automaticConnection = automaticConnection;
            _log = log;
        }

        public async Task Handle(AlwaysOnVpnEnabledChangedEvent e)
        {
            if (!e.NewValue.HasValue)
                return;

            var lastValue = _lastReceivedEnabledValue;
            _lastReceivedEnabledValue = e.NewValue.Value;

            var isVpnConnectedStatusUnknown = lastValue is null && e.IsFetchedOnline;
            // Example: last false and new true gives a connect; last null, new true and fetched
            // online gives a connect; last null and fetched offline, or last already true, does
            // nothing.
            if (e.NewValue.Value && (lastValue == false || isVpnConnectedStatusUnknown))
            {
                await _automaticConnection.EnsureConnection();

                try
                {
                    await _autoConnectSetting.Overwrite(true, false);
                }
                catch (DomainException ex)
                {
                    _log.Error("Couldn't enable Auto-connect setting when AlwaysOnVpn got enabled", ex);
                }
            }
        }

        public Task Handle(AlwaysOnVpnStateEventBase e)
            => SyncTask.Run(() => _lastReceivedEnabledValue = e.IsOn);
    }
}
