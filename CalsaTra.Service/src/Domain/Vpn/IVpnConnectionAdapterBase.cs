/*
 * Defines a VPN adapter, generic over config and error types, that connects, disconnects and
 * raises state-change and error events.
 */
using System;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn
{
    public interface IVpnConnectionAdapterBase<TConfig, TError>
    {
        event EventHandler<VpnConnection> VpnStateChanged;
        event EventHandler<TError> ErrorOccurred;
        void Connect(TConfig connection);
        void Disconnect();
        VpnConnection GetCurrentConnection();
    }
}
