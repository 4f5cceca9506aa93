/*
 * Takes SetIsThreatBlockEnabledSettingCmd messages and overwrites the threat block setting with
 * their NewValue.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.ThreatBlock;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class ThreatBlockSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IThreatBlockSetting _threatBlockSetting;

        public ThreatBlockSettingCommandsListener(IThreatBlockSetting threatBlockSetting,
                                                          IMainThread mainThread,
                                                          ILog log,
                                                          IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _threatBlockSetting = threatBlockSetting;
        }

        public Task SetIsThreatBlockEnabled(SetIsThreatBlockEnabledSettingCmd cmd)
        {
            // Overwrite is wrapped in a delegate for RunOnMainThread under the name
            // "SetIsThreatBlockEnabled", so it runs when the base class invokes it. The handler
            // returns RunOnMainThread's Task.
            return RunOnMainThread(() => _threatBlockSetting.Overwrite(cmd.NewValue), "SetIsThreatBlockEnabled");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Routes the command type from the given server to SetIsThreatBlockEnabled; without
            // this line no message reaches the handler through the server.
            messaging.Subscribe<SetIsThreatBlockEnabledSettingCmd>(SetIsThreatBlockEnabled);
        }
    }
}
