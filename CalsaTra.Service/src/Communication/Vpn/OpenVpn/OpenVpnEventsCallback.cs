/*
 * Passes IOpenVpnConnection state changes and errors on to every registered client through
 * SafeCall. The last state is remembered, so the first client to register after a period with no
 * listeners receives the current state right away. Errors are not replayed.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.Vpn;
using CalsaTra.Service.Domain.Vpn.OpenVpn;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.OpenVpn;

namespace CalsaTra.Service.Communication.Vpn.OpenVpn
{
    public class OpenVpnEventsCallback : EventsCallback<IOpenVpnEventsCallback>
    {
        /// <summary>
        /// Stays (null, null) until the first state change, and no replay is sent while Item1 is
        /// null.
        /// </summary>
        private (VpnConnection, string) _lastState = (null, null);

        public OpenVpnEventsCallback(ILog log, IOpenVpnConnection openVpnConnection) : base(log)
        {
            HasAtLeastOneListenerChanged += OnHasAtLeastOneListenerChanged;
            openVpnConnection.VpnStateChanged += OnStateChanged;
            openVpnConnection.ErrorOccurred += OnErrorOccurred;
        }

        private void OnHasAtLeastOneListenerChanged(object sender, bool hasAtLeastOneListener)
        {
            // Only the change to true, sent when the listener count goes from zero to one,
            // triggers the replay. The change to false is ignored.
            if (hasAtLeastOneListener && _lastState.Item1 != null)
            {
                OnStateChanged(sender, _lastState);
            }
        }

        private void OnStateChanged(object _, (VpnConnection state, string initiatorWindowsUsername) e)
        {
            // The state is stored before it is sent, so a client that registers later still gets
            // the latest state.
            _lastState = e;
            SafeCall(c =>
                c.OnStateChanged(e.state, e.initiatorWindowsUsername));
        }

        private void OnErrorOccurred(object sender, (OpenVpnError error, string initiatorWindowsUsername) e)
        {
            SafeCall(c =>
                c.OnErrorOccurred(e.error, e.initiatorWindowsUsername));
        }
    }
}
