/*
 * Defines VPN connections that pair each connection state and error with the initiating Windows
 * user name. The non-generic part covers disconnecting and reading state, and the generic part
 * adds connecting and errors.
 */
using System;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn
{
    public interface IVpnConnectionBase
    {
        /// <summary>
        /// Each event pairs the connection state with the Windows user name passed as the
        /// initiator.
        /// </summary>
        event EventHandler<(VpnConnection Connection, string InitiatorWindowsUsername)> VpnStateChanged;
        void Disconnect(string initiatorWindowsUsername);
        (VpnConnection Connection, string InitiatorWindowsUsername) GetCurrentConnection();
    }

    public interface IVpnConnectionBase<TConfig, TError> : IVpnConnectionBase
    {
        event EventHandler<(TError VpnError, string InitiatorWindowsUsername)> ErrorOccurred;
        void Connect(TConfig connection, string initiatorWindowsUsername);
    }
}
