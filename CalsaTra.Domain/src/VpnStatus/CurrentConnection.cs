/*
 * Tracks the active VPN connection from state events. It resolves the connection's gateway from
 * the most recent gateway dictionary.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Domain.VpnStatus
{
    public class CurrentConnection : ICurrentConnection, 
        IListen<VpnStateChangedEvent>,
        IListen<GatewaysChangedEvent>
    {
        private DictionaryWithFallback<Gateway> _gatewaysDictionary = new DictionaryWithFallback<Gateway>();
        
        /// <summary>
        /// True when the last state event was not Disconnected and carried connection info.
        /// </summary>
        public bool IsActive => ActiveInfo != null;
        
        public ConnectionAttemptInfo ActiveInfo { get; private set; }
        /// <summary>
        /// Looked up on every access, so a later GatewaysChangedEvent changes the result without a
        /// new state event.
        /// </summary>
        public Option<Gateway> ActiveGateway => _gatewaysDictionary.GetById(ActiveInfo?.GatewayId);

        public Task Handle(GatewaysChangedEvent e)
        {
            return Run(() => _gatewaysDictionary = e.GatewaysDictionary);
        }

        public Task Handle(VpnStateChangedEvent e)
        {
            return Run(() =>
            {
                // Connecting with connection info counts as active. Disconnected, or any state
                // without info, clears it.
                ActiveInfo = e.State == VpnState.Disconnected || !e.ConnectionInfo.HasValue
                    ? null
                    : e.ConnectionInfo.Value;
            });
        }
    }
}
