/*
 * Takes SetIsKillSwitchEnabledSettingCmd messages and overwrites the kill switch setting with
 * their NewValue. The write goes through RunOnMainThread from the base class rather than running
 * on the delivering call.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.KillSwitch;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class IsKillSwitchEnabledSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IIsKillSwitchEnabledSetting _isKillSwitchEnabledSetting;

        public IsKillSwitchEnabledSettingCommandsListener(IIsKillSwitchEnabledSetting isKillSwitchEnabledSetting,
                                                          IMainThread mainThread,
                                                          ILog log,
                                                          IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _isKillSwitchEnabledSetting = isKillSwitchEnabledSetting;
        }

        public Task SetIsKillSwitchEnabled(SetIsKillSwitchEnabledSettingCmd cmd)
        {
            // The delegate is handed to RunOnMainThread with the label "SetIsKillSwitchEnabled".
            // Overwrite runs when RunOnMainThread invokes the delegate, not inline in this method,
            // and the returned Task is that call's.
            return RunOnMainThread(() => _isKillSwitchEnabledSetting.Overwrite(cmd.NewValue), "SetIsKillSwitchEnabled");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Binds the command type to the handler above on the given server.
            messaging.Subscribe<SetIsKillSwitchEnabledSettingCmd>(SetIsKillSwitchEnabled);
        }
    }
}
