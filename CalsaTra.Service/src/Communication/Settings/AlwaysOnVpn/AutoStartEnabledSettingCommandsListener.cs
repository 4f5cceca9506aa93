/*
 * Takes SetIsAutoStartEnabledSettingCmd messages and overwrites the auto-start setting with their
 * NewValue. The write happens inside a delegate passed to RunOnMainThread along with the name
 * "SetIsAutoStartEnabled". The handler returns the Task from that call.
 */
using CalsaTra.ServiceContracts.Settings.AppMessages;
using CalsaTra.Domain.Settings.AutoStart;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class AutoStartEnabledSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IIsAutoStartEnabledSetting _isAutoStartEnabled;
        public AutoStartEnabledSettingCommandsListener(IIsAutoStartEnabledSetting autoStartEnabledSetting, 
                                                       IMainThread mainThread, 
                                                       ILog log, 
                                                       IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _isAutoStartEnabled = autoStartEnabledSetting;
        }

        public Task SetIsAutoStartEnabled(SetIsAutoStartEnabledSettingCmd cmd)
        {
            return RunOnMainThread(() => _isAutoStartEnabled.Overwrite(cmd.NewValue), "SetIsAutoStartEnabled");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Binds the command type to SetIsAutoStartEnabled on the server passed in.
            messaging.Subscribe<SetIsAutoStartEnabledSettingCmd>(SetIsAutoStartEnabled);
        }
    }
}
