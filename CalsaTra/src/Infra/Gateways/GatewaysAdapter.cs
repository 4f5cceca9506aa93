using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.Gateways;

namespace CalsaTra.Infra.Gateways
{
    /// <summary>
    /// Asks the service to reload the gateways; the new list comes back as GatewaysChangedEvent.
    /// </summary>
    public class GatewaysAdapter : IGateways
    {
        private readonly IMessagingClient _messagingClient;

        public GatewaysAdapter(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        public Task ForceRefresh(CancellationToken cancellationToken = default)
        {
            return _messagingClient.Command(new GatewaysForceRefreshCmd(), cancellationToken);
        }
    }
}
