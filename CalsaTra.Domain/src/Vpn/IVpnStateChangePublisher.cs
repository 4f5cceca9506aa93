using System;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Raises an event whenever the VPN state changes.
    /// </summary>
    public interface IVpnStateChangePublisher
    {
        event EventHandler<VpnStateEventArgs> StateChanged;
    }
}
