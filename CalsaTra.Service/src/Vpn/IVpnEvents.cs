using System;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Vpn
{
    /// <summary>
    /// Lets other parts react to VPN connection changes without holding the connection itself.
    /// </summary>
    public interface IVpnEvents
    {
        /// <summary>
        /// Occurs when VPN is connecting.
        /// </summary>
        event EventHandler<ConnectionAttemptInfo> Connecting;

        /// <summary>
        /// Occurs when VPN is disconnecting
        /// </summary>
        event EventHandler Disconnecting;
    }
}
