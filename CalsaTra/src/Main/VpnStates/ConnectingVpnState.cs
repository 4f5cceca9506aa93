/*
 * Represents a connection in progress, carrying the target gateway name and protocol and letting
 * the user cancel by disconnecting; like the connected state it reports itself as active.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Vpn;
using CalsaTra.Domain2.Vpn.Models;

namespace CalsaTra.Main.VpnStates
{
    public class ConnectingVpnState : VpnState
    {
        private readonly IVpn _vpn;
        private readonly ILog _log;

        public ConnectingVpnState(IVpn vpn, ILog log,
            string gatewayId, string gatewayDisplayName, VpnTechnology vpnProtocol) : base(gatewayId)
        {
            _vpn = vpn;
            _log = log;
            GatewayDisplayName = gatewayDisplayName;
            VpnProtocol = vpnProtocol;
        }

        public string GatewayDisplayName { get; }
        public VpnTechnology VpnProtocol { get; }
        
        /// <summary>
        /// async void, so Disconnect returns before the VPN call finishes.
        /// </summary>
        public async void Disconnect()
        {
            _log.Info("User: Disconnect (ConnectingVpnState)");
            await _vpn.Disconnect();
        }

        public override bool IsActive => true;
    }
}
