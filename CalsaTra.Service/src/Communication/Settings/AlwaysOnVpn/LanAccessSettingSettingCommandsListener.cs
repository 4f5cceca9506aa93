/*
 * Takes SetIsLanAccessEnabledSettingCmd messages and overwrites the LAN access setting with their
 * NewValue.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.LanAccess;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class LanAccessSettingSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly ILanAccessSetting _lanAccessSetting;
        public LanAccessSettingSettingCommandsListener(ILanAccessSetting lanAccessSetting, 
                                                       IMainThread mainThread, 
                                                       ILog log, 
                                                       IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
           _lanAccessSetting = lanAccessSetting;
        }

        public Task SetIsLanAccessEnabled(SetIsLanAccessEnabledSettingCmd cmd)
        {
            // The write is passed as a delegate to RunOnMainThread under the name
            // "SetIsLanAccessEnabled" and is not performed inline. The Task returned is the one
            // RunOnMainThread gives back.
            return RunOnMainThread(() => _lanAccessSetting.Overwrite(cmd.NewValue), "SetIsLanAccessEnabled");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Routes the command type from the given server to SetIsLanAccessEnabled.
            messaging.Subscribe<SetIsLanAccessEnabledSettingCmd>(SetIsLanAccessEnabled);
        }
    }
}
