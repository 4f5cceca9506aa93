/*
 * Implements the domain VPN interface by sending connect and disconnect commands through the
 * messaging client. Connect starts the service monitor and Disconnect stops it, each before its
 * command is sent.
 */
using System.Threading.Tasks;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Domain2.Vpn;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.Vpn.AppMessages;

namespace CalsaTra.Infra.Vpn
{
    public class VpnAdapter : IVpn
    {
        private readonly IServiceMonitor _serviceMonitor;
        private readonly IMessagingClient _messagingClient;

        public VpnAdapter(IMessagingClient messagingClient, IServiceMonitor serviceMonitor)
        {
            _messagingClient = messagingClient;
            _serviceMonitor = serviceMonitor;
        }

        /// <summary>
        /// The monitor is started before the command is sent, so it is running even if the command
        /// fails. The command carries gateway.Identifier, not Id.
        /// </summary>
        public Task Connect(Gateway gateway)
        {
            _serviceMonitor.Start();

            return _messagingClient.Command(new VpnConnectCmd
            {
                GatewayId = gateway.Identifier
            });
        }

        /// <summary>
        /// Stops the monitor first, then sends the disconnect command and returns its Task.
        /// </summary>
        public Task Disconnect()
        {
            _serviceMonitor.Stop();

            return _messagingClient.Command(new VpnDisconnectCmd());
        }
    }
}
