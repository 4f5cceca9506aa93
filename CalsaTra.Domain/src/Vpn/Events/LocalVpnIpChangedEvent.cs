/*
 * Carries an optional VPN connection info as an event payload, stored exactly as passed with no
 * null check.
 */
using CalsaTra.Domain.Vpn.Models;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Vpn.Events
{
    public class LocalVpnIpChangedEvent
    {
        public LocalVpnIpChangedEvent(Option<VpnConnectionInfo> vpnConnectionInfo)
        {
            VpnConnectionInfo = vpnConnectionInfo;
        }

        public Option<VpnConnectionInfo> VpnConnectionInfo { get; }
    }
}
