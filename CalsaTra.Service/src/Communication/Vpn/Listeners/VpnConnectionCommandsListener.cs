/*
 * Handles the app's VPN connect and disconnect commands by calling IVpn through the inherited
 * SafelyRunOnMainThread, each tagged with its handler name. Subscribe registers both handlers with
 * the messaging server.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Vpn;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Vpn.AppMessages;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service.Communication.Vpn.Listeners
{
    public class VpnConnectionCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IVpn _vpn;

        public VpnConnectionCommandsListener(IVpn vpn, IMainThread mainThread, ILog log, IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _vpn = vpn;
        }

        /// <summary>
        /// Only GatewayId is taken from the connect command and passed to IVpn.Connect.
        /// </summary>
        public Task Connect(VpnConnectCmd cmd) =>
            SafelyRunOnMainThread(() => _vpn.Connect(cmd.GatewayId), nameof(Connect));

        /// <summary>
        /// Disconnect reads nothing from its command.
        /// </summary>
        public Task Disconnect(VpnDisconnectCmd _) =>
            SafelyRunOnMainThread(() => _vpn.Disconnect(), nameof(Disconnect));

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<VpnConnectCmd>(Connect);
            messaging.Subscribe<VpnDisconnectCmd>(Disconnect);
        }
    }
}
