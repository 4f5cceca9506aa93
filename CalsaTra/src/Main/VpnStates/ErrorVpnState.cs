/*
 * A failed-connection state that keeps the gateway it was using so the user can retry; it reports
 * itself inactive.
 */
using System;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Domain2.Vpn;
using DalnoTro.Utils;

namespace CalsaTra.Main.VpnStates
{
    public class ErrorVpnState : VpnState
    {
        private readonly IVpn _vpn;
        private readonly ILog _log;
        private readonly Option<Gateway> _gateway;

        /// <summary>
        /// GatewayId is null when no gateway is given.
        /// </summary>
        public ErrorVpnState(IVpn vpn, ILog log, Option<Gateway> gateway) : base(gateway.HasValue ? gateway.Value.Identifier : null)
        {
            _vpn = vpn;
            _log = log;
            _gateway = gateway;
        }

        public async void Reconnect()
        {
            _log.Info("User: Connect (ErrorVpnState)");
            // Reads the option's Value, so reconnecting requires the state to have been built with
            // a gateway.
            await _vpn.Connect(_gateway.Value);
        }

        public override bool IsActive => false;
    }
}
