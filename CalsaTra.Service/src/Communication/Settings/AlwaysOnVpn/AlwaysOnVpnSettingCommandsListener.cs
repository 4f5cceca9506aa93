/*
 * Takes SetAlwaysOnVpnSettingCmd messages from the messaging server and writes the value they
 * carry into the always-on VPN setting. Subscribe binds the command type to
 * SetAlwaysOnVpnSettingEnabled on the server it is given. That handler does not call Overwrite
 * inline: it passes the call as a delegate to RunOnMainThread from the base class, together with a
 * name string, and returns that call's Task.
 */
using CalsaTra.ServiceContracts.Settings.AppMessages;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Service.Communication.AppMessagesHandling;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class AlwaysOnVpnSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IAlwaysOnVpnSetting _alwaysOnVpnSetting;
        public AlwaysOnVpnSettingCommandsListener(IAlwaysOnVpnSetting alwaysOnVpnSetting, 
                                                  IMainThread mainThread, 
                                                  ILog log, 
                                                  IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _alwaysOnVpnSetting = alwaysOnVpnSetting;
        }

        public Task SetAlwaysOnVpnSettingEnabled(SetAlwaysOnVpnSettingCmd cmd)
        {
            return RunOnMainThread(() => _alwaysOnVpnSetting.Overwrite(cmd.NewValue), "SetAlwaysOnVpnSettingEnabled");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<SetAlwaysOnVpnSettingCmd>(SetAlwaysOnVpnSettingEnabled);
        }
    }
}
