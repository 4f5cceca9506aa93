using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.Service.Domain.Update;
using CalsaTra.ServiceContracts.Update.AppMessages;

namespace CalsaTra.Service.Communication.Update.Listeners
{
    /// <summary>
    /// Takes the app's commands to start a downloaded update and to check for one now.
    /// </summary>
    public class UpdateCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IUpdates _updates;

        public UpdateCommandsListener(IUpdates updates,
            IMainThread mainThread, ILog log, IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _updates = updates;
        }

        public Task StartUpdate(StartUpdateCmd _) =>
            SafelyRunOnMainThread(() => _updates.StartUpdate(), nameof(StartUpdate));

        /// <summary>
        /// The result comes back later as an update event, not as the reply to this command.
        /// </summary>
        public Task CheckForUpdate(CheckForUpdateCmd _) =>
            SafelyRunOnMainThread(() => _updates.CheckForUpdate(), nameof(CheckForUpdate));

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<StartUpdateCmd>(StartUpdate);
            messaging.Subscribe<CheckForUpdateCmd>(CheckForUpdate);
        }
    }
}
