/*
 * Handles the app's SendMfaSmsCmd by calling IAuthenticationApi.SendMfaSms through the inherited
 * RunOnMainThread. Subscribe registers this one handler with the messaging server.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service.Communication.LoginFlow.Listeners
{
    public class MfaCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IAuthenticationApi _authApi;

        public MfaCommandsListener(IAuthenticationApi authApi, IMainThread mainThread, ILog log, 
            IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _authApi = authApi;
        }

        /// <summary>
        /// The handler reads nothing from the command, and CancellationToken.None leaves the API
        /// call uncancellable from here.
        /// </summary>
        public Task SendMfaSms(SendMfaSmsCmd _) =>
            RunOnMainThread(() => _authApi.SendMfaSms(CancellationToken.None), nameof(SendMfaSms));

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<SendMfaSmsCmd>(SendMfaSms);
        }
    }
}
