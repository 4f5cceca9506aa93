/*
 * Pairs a reported VPN state with optional details of the gateway and protocol in use.
 */
using DalnoTro.Utils;
using CalsaTra.Domain2.Vpn.Models;

namespace CalsaTra.Domain2.Vpn.Events
{
    public class VpnStateChangedEvent
    {
        public VpnStateChangedEvent(VpnState connectionState, Option<ConnectionInfo> connectionInfo)
        {
            State = connectionState;
            ConnectionInfo = connectionInfo;
        }

        public VpnState State { get; }
        /// <summary>
        /// None when no attempt is known, as in the Disconnected event published when the service
        /// is not running.
        /// </summary>
        public Option<ConnectionInfo> ConnectionInfo { get; }
    }
}
