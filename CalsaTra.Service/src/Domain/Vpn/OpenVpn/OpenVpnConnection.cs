/*
 * Wraps the OpenVPN adapter and tags each of its events with the username of the last initiator.
 * Connect and Disconnect first record the username, then raise an emulated Connecting or
 * Disconnected state, and only then call the adapter, so listeners see the new state before the
 * adapter reports anything. Events from the adapter read the username from the shared context when
 * they fire. They therefore carry whoever acted last, not necessarily whoever started the change.
 * GetCurrentConnection pairs the adapter's state with that same stored name.
 */
using System;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn.OpenVpn
{
    public partial class OpenVpnConnection : IOpenVpnConnection
    {
        private readonly IOpenVpnConnectionAdapter _openVpnConnectionAdapter;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        public OpenVpnConnection(IOpenVpnConnectionAdapter openVpnConnectionAdapter,
            ActionsInitiatorContext actionsInitiatorContext)
        {
            _openVpnConnectionAdapter = openVpnConnectionAdapter;
            _actionsInitiatorContext = actionsInitiatorContext;
            // The lambdas read the context each time an event fires, not when they are subscribed.
            _openVpnConnectionAdapter.VpnStateChanged += (sender, e) =>
                VpnStateChanged?.Invoke(this, (e, _actionsInitiatorContext.LastInitiatorWindowsUsername));
            _openVpnConnectionAdapter.ErrorOccurred += (sender, e) =>
                ErrorOccurred?.Invoke(this, (e, _actionsInitiatorContext.LastInitiatorWindowsUsername));
        }

        public event EventHandler<(VpnConnection, string)> VpnStateChanged;
        public event EventHandler<(OpenVpnError, string)> ErrorOccurred;

        public void Connect(OpenVpnConnectionConfig connection, string initiatorWindowsUsername)
        {
            // The username is set first so that any adapter events raised during the connect
            // already carry it.
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            VpnStateChanged?.Invoke(this,
                (VpnHelper.EmulateState(VpnConnection.State.Connecting, connection.ConnectionAttempt), initiatorWindowsUsername));
            _openVpnConnectionAdapter.Connect(connection);
        }

        public void Disconnect(string initiatorWindowsUsername)
        {
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            VpnStateChanged?.Invoke(this,
                (VpnHelper.EmulateState(VpnConnection.State.Disconnected), initiatorWindowsUsername));
            _openVpnConnectionAdapter.Disconnect();
        }

        public (VpnConnection, string) GetCurrentConnection() =>
            (_openVpnConnectionAdapter.GetCurrentConnection(), _actionsInitiatorContext.LastInitiatorWindowsUsername);
    }
}
