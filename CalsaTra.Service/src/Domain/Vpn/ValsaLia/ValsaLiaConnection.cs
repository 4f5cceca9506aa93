/*
 * Wraps the ValsaLia adapter in the same way as the OpenVPN connection. Each adapter state or
 * error event is forwarded with the last initiator's username read from the shared context.
 * Connect, Disconnect and RemoveAdapter record the caller's username. Each then raises an emulated
 * state straight away, Connecting for Connect and Disconnected for the other two, before calling
 * the adapter. GetCurrentConnection returns the adapter's state with the stored username.
 * GenerateKeys passes through to the adapter and does not change the context. The adapter
 * interface is nested inside this class and adds RemoveAdapter and GenerateKeys to the shared
 * adapter base.
 */
using System;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn.ValsaLia
{
    public class ValsaLiaConnection : IValsaLiaConnection
    {
        private readonly IValsaLiaConnectionAdapter _valsaLiaConnectionAdapter;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        public ValsaLiaConnection(IValsaLiaConnectionAdapter valsaLiaConnectionAdapter,
            ActionsInitiatorContext actionsInitiatorContext)
        {
            _valsaLiaConnectionAdapter = valsaLiaConnectionAdapter;
            _actionsInitiatorContext = actionsInitiatorContext;
            // Forwarding reads LastInitiatorWindowsUsername when the event fires, so the name can
            // be from a later call than the one that caused the change.
            _valsaLiaConnectionAdapter.VpnStateChanged += (sender, e) =>
                VpnStateChanged?.Invoke(this, (e, _actionsInitiatorContext.LastInitiatorWindowsUsername));
            _valsaLiaConnectionAdapter.ErrorOccurred += (sender, e) =>
                ErrorOccurred?.Invoke(this, (e, _actionsInitiatorContext.LastInitiatorWindowsUsername));
        }
        public event EventHandler<(VpnConnection, string)> VpnStateChanged;
        public event EventHandler<(ValsaLiaError, string)> ErrorOccurred;
        /// <summary>
        /// Listeners are told the connection is Disconnected before the adapter is removed.
        /// </summary>
        public void RemoveAdapter(string initiatorWindowsUsername)
        {
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            VpnStateChanged?.Invoke(this,
                (VpnHelper.EmulateState(VpnConnection.State.Disconnected), initiatorWindowsUsername));
            _valsaLiaConnectionAdapter.RemoveAdapter();
        }
        /// <summary>
        /// The username is recorded before the emulated Connecting state is raised and before the
        /// adapter starts, so both carry the new name.
        /// </summary>
        public void Connect(ValsaLiaConnectionConfig connection, string initiatorWindowsUsername)
        {
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            VpnStateChanged?.Invoke(this,
                (VpnHelper.EmulateState(VpnConnection.State.Connecting, connection.ConnectionAttempt), initiatorWindowsUsername));
            _valsaLiaConnectionAdapter.Connect(connection);
        }

        public void Disconnect(string initiatorWindowsUsername)
        {
            _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
            VpnStateChanged?.Invoke(this,
                (VpnHelper.EmulateState(VpnConnection.State.Disconnected), initiatorWindowsUsername));
            _valsaLiaConnectionAdapter.Disconnect();
        }

        public (VpnConnection, string) GetCurrentConnection() =>
            (_valsaLiaConnectionAdapter.GetCurrentConnection(), _actionsInitiatorContext.LastInitiatorWindowsUsername);

        public (string PrivateKey, string PublicKey) GenerateKeys() => _valsaLiaConnectionAdapter.GenerateKeys();

        public interface IValsaLiaConnectionAdapter : IVpnConnectionAdapterBase<ValsaLiaConnectionConfig, ValsaLiaError>
        {
            void RemoveAdapter();
            (string privateKey, string publicKey) GenerateKeys();
        }
    }
}
