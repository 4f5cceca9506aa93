/*
 * Handles the app's StartAlwaysOnVpnTemporaryOffCmd by calling IAlwaysOnVpnTemporaryOff.Start
 * through the inherited SafelyRunOnMainThread. Subscribe registers this single handler with the
 * messaging server.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.AlwaysOnVpn.AppMessages;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service.Communication.Vpn.Listeners
{
    public class AlwaysOnVpnTemporaryOffCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IAlwaysOnVpnTemporaryOff _alwaysOnVpnTemporaryOff;

        public AlwaysOnVpnTemporaryOffCommandsListener(IAlwaysOnVpnTemporaryOff alwaysOnVpnTemporaryOff,
            IMainThread mainThread, ILog log, IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _alwaysOnVpnTemporaryOff = alwaysOnVpnTemporaryOff;
        }

        /// <summary>
        /// The command's contents are not read; receiving it is enough to call Start.
        /// </summary>
        public Task Start(StartAlwaysOnVpnTemporaryOffCmd _) =>
            SafelyRunOnMainThread(() => _alwaysOnVpnTemporaryOff.Start(), nameof(Start));

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<StartAlwaysOnVpnTemporaryOffCmd>(Start);
        }
    }
}
