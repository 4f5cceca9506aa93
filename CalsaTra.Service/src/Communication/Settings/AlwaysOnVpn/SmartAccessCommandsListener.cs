/*
 * Takes SetSmartAccessDnsNameCmd messages and overwrites the smart access online settings with the
 * NewValue they carry. The write goes through RunOnMainThread from the base class.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.SmartAccess;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class SmartAccessCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly ISmartAccessOnlineSettings _smartAccessOnlineSettings;

        public SmartAccessCommandsListener(
            ISmartAccessOnlineSettings smartAccessOnlineSettings, 
            IMainThread mainThread, 
            ILog log,
            IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _smartAccessOnlineSettings = smartAccessOnlineSettings;
        }

        public Task SetSmartAccessDnsName(SetSmartAccessDnsNameCmd cmd)
        {
            // The command's NewValue is passed to Overwrite as it is, with no check in this class.
            // The write runs when RunOnMainThread invokes the delegate, labelled
            // "SetSmartAccessDnsName".
            return RunOnMainThread(() => _smartAccessOnlineSettings.Overwrite(cmd.NewValue), "SetSmartAccessDnsName");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Binds the command type to SetSmartAccessDnsName on the server passed in.
            messaging.Subscribe<SetSmartAccessDnsNameCmd>(SetSmartAccessDnsName);
        }
    }
}
