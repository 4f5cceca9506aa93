/*
 * Takes SetAreVpnNotificationsEnabledSettingCmd messages and overwrites the VPN notifications
 * setting with the NewValue they carry.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.VpnNotifications;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class AreVpnNotificationsEnabledSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IAreVpnNotificationsEnabledSetting _areVpnNotificationsEnabledSetting;

        public AreVpnNotificationsEnabledSettingCommandsListener(IAreVpnNotificationsEnabledSetting areVpnNotificationsEnabledSetting,
                                                          IMainThread mainThread,
                                                          ILog log,
                                                          IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _areVpnNotificationsEnabledSetting = areVpnNotificationsEnabledSetting;
        }

        public Task SetAreVpnNotificationsEnabled(SetAreVpnNotificationsEnabledSettingCmd cmd)
        {
            // The overwrite lives in the delegate given to RunOnMainThread, so it runs wherever
            // that base method invokes it, not inline here. The string names the operation for the
            // base class, and the method returns RunOnMainThread's Task unchanged.
            return RunOnMainThread(() => _areVpnNotificationsEnabledSetting.Overwrite(cmd.NewValue), "SetAreVpnNotificationsEnabled");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // This subscription routes the command type from the given server to the handler
            // above; a new command type needs its own line like this one.
            messaging.Subscribe<SetAreVpnNotificationsEnabledSettingCmd>(SetAreVpnNotificationsEnabled);
        }
    }
}
