/*
 * Immutable event that pairs a new VPN state with optional connection-attempt info.
 * CurrentConnection and VpnStateNotifications read both.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn.Events
{
    public class VpnStateChangedEvent
    {
        public VpnStateChangedEvent(VpnState vpnState, Option<ConnectionAttemptInfo> connectionInfoInfo)
        {
            State = vpnState;
            ConnectionInfo = connectionInfoInfo;
        }
        
        public VpnState State { get; }
        public Option<ConnectionAttemptInfo> ConnectionInfo { get; }
    }
}
