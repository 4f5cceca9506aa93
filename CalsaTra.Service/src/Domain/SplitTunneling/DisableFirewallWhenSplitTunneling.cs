/*
 * Opens or closes a temporary firewall exception as VPN connections change state. It subscribes to
 * every publisher passed in. A Disconnected event releases any unblock for that sender. Any other
 * state is treated as a connection attempt: the sender's non-VPN traffic is unblocked when the
 * attempt lists split tunnel routes through the VPN, and released otherwise. The sender object is
 * passed unchanged to each firewall call.
 */
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Service.Domain.Firewall;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using DalnoTro.Utils;

namespace CalsaTra.Service.Domain.SplitTunneling
{
    public class DisableFirewallWhenSplitTunneling : INeedToBeResolved
    {
        private readonly IFirewallTemporaryOff _firewallTemporaryOff;

        public DisableFirewallWhenSplitTunneling(
            IFirewallTemporaryOff firewallTemporaryOff,
            IEnumerable<IVpnStateChangePublisher> vpnConnections)
        {
            _firewallTemporaryOff = firewallTemporaryOff;
            foreach (var vpnStateChangePublisher in vpnConnections)
            {
                vpnStateChangePublisher.StateChanged += OnStateChanged;
            }
        }

        private void OnStateChanged(object sender, VpnStateEventArgs e)
        {
            if (e.ConnectionState == VpnState.Disconnected)
            {
                OnDisconnecting(sender);
                return;
            }
            // The explicit cast expects the event's server to be a ConnectionAttemptInfo for every
            // state other than Disconnected.
            OnConnecting(sender, (ConnectionAttemptInfo)e.Server);
        }

        private void OnConnecting(object sender, ConnectionAttemptInfo connectionAttempt)
        {
            // An empty route list releases any earlier unblock, so a reconnect without split
            // tunneling does not keep the exception open.
            if (connectionAttempt.SplitTunnelRoutesThroughVpn.Any())
            {
                _firewallTemporaryOff.TemporaryUnblockNonVpnTraffic(sender);
            }
            else
            {
                _firewallTemporaryOff.ReleaseTemporaryUnblock(sender);
            }
        }

        private void OnDisconnecting(object sender)
        {
            _firewallTemporaryOff.ReleaseTemporaryUnblock(sender);
        }
    }
}
