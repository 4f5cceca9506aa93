/*
 * Lets the app ask the service to refresh its gateways. Subscribe registers ForceRefresh for
 * GatewaysForceRefreshCmd, and each command triggers IGateways.ForceRefresh through the base
 * class's SafelyRunOnMainThread.
 */
using CalsaTra.ServiceContracts.Gateways;
using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Gateways;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;

namespace CalsaTra.Service.Communication.Gateways.Listeners
{
    public class GatewaysCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IGateways _gateways;

        public GatewaysCommandsListener(IGateways gateways, 
            IMainThread mainThread, 
            ILog log, 
            IMessagingServer messagingServer): base(mainThread, log, messagingServer)
        {
            _gateways = gateways;
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<GatewaysForceRefreshCmd>(ForceRefresh);
        }

        private Task ForceRefresh(GatewaysForceRefreshCmd cmd)
        {
            // CancellationToken.None means the refresh is not cancelled from this side; the
            // command's fields are not read, and nameof passes the handler's name to the helper.
            return SafelyRunOnMainThread(() => _gateways.ForceRefresh(CancellationToken.None), nameof(ForceRefresh));
        }
    }
}
