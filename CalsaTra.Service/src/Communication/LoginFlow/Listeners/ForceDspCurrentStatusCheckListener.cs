/*
 * Answers the app's ForceDspCurrentStatusCheckCmd by asking IDspForceStatusUpdate to refresh.
 * Subscribe registers the handler with the messaging server, and the handler runs the refresh
 * through the inherited RunOnMainThread, tagged with its own name.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.DeviceSecurityPosture.AppMessages;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service.Communication.LoginFlow.Listeners
{
    public class ForceDspCurrentStatusCheckListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IDspForceStatusUpdate _dspForceStatusUpdate;

        public ForceDspCurrentStatusCheckListener(IDspForceStatusUpdate dspForceStatusUpdate, IMainThread mainThread,
            ILog log, IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _dspForceStatusUpdate = dspForceStatusUpdate;
        }

        /// <summary>
        /// The command carries nothing the handler reads; its arrival alone triggers ForceRefresh.
        /// </summary>
        public Task ForceDspCurrentStatusCheck(ForceDspCurrentStatusCheckCmd _) => 
            RunOnMainThread(() => _dspForceStatusUpdate.ForceRefresh(), nameof(ForceDspCurrentStatusCheck));

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<ForceDspCurrentStatusCheckCmd>(ForceDspCurrentStatusCheck);
        }
    }
}
