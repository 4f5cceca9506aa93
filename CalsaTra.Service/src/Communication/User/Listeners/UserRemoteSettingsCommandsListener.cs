/*
 * Lets the app ask for the user's remote settings to be refreshed through one command that has no
 * reply.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.User;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.User.AppMessages;

namespace CalsaTra.Service.Communication.User.Listeners
{
    public class UserRemoteSettingsCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly CalsaTra.Domain.User.IUser _user;

        public UserRemoteSettingsCommandsListener(
            CalsaTra.Domain.User.IUser user, 
            IMainThread mainThread,
            ILog log, 
            IMessagingServer messagingServer) 
            : base(mainThread, log, messagingServer)
        {
            _user = user;
        }

        /// <summary>
        /// SyncTask.Run supplies the Task that RunOnMainThread expects around the synchronous
        /// refresh. The refresh therefore runs inside the main-thread invocation, and its domain
        /// errors are logged and rethrown as contract exceptions.
        /// </summary>
        public Task RefreshRemoteSettings(RefreshRemoteSettingsCmd cmd)
            => RunOnMainThread(() => SyncTask.Run(() =>
            {
                _user.RefreshRemoteSettings();
            }));
        
        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<RefreshRemoteSettingsCmd>(RefreshRemoteSettings);
        }
    }
}
