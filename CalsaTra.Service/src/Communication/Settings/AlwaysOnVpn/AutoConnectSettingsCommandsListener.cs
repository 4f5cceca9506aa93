/*
 * Takes three auto-connect commands from the messaging server and writes each into its own
 * setting: app-start auto-connect, Wi-Fi auto-connect, and the gateway to auto-connect to.
 * Subscribe maps each command type to one handler. Each handler wraps a single Overwrite call in
 * RunOnMainThread with its own name string and returns that Task. The three settings share no
 * state inside this class, so here the commands do not depend on one another.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class AutoConnectSettingsCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IIsAppStartAutoConnectEnabledSetting _isAppStartAutoConnectEnabledSetting;
        private readonly IIsWiFiAutoConnectEnabledSetting _wiFiAutoConnectEnabledSetting;
        /// <summary>
        /// Holds the gateway setting, which is written with the command's GatewayId rather than
        /// with a NewValue like the other two.
        /// </summary>
        private readonly IAutoConnectToGatewayByIdentifierSetting _autoConnectToGateway;
        public AutoConnectSettingsCommandsListener(
            IIsAppStartAutoConnectEnabledSetting isAppStartAutoConnectEnabledSetting,
            IIsWiFiAutoConnectEnabledSetting isWiFiAutoConnectEnabledSetting,
            IAutoConnectToGatewayByIdentifierSetting autoConnectToGatewaySetting,
            IMainThread mainThread,
            ILog log,
            IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _isAppStartAutoConnectEnabledSetting = isAppStartAutoConnectEnabledSetting;
            _wiFiAutoConnectEnabledSetting = isWiFiAutoConnectEnabledSetting;
            _autoConnectToGateway = autoConnectToGatewaySetting;
        }

        public Task SetAppStartAutoConnect(SetAppStartAutoConnectSettingCmd cmd)
        {
            return RunOnMainThread(() => _isAppStartAutoConnectEnabledSetting.Overwrite(cmd.NewValue), "SetAppStartAutoConnect");
        }

        public Task SetWiFiAutoConnect(SetWiFiAutoConnectSettingCmd cmd)
        {
            return RunOnMainThread(() => _wiFiAutoConnectEnabledSetting.Overwrite(cmd.NewValue), "SetWiFiAutoConnect");
        }

        public Task SetAutoConnectGateway(SetAutoConnectGatewaySettingCmd cmd)
        {
            // Only cmd.GatewayId is passed on; this class does no lookup or check on it before
            // Overwrite.
            return RunOnMainThread(() => _autoConnectToGateway.Overwrite(cmd.GatewayId), "SetAutoConnectGateway");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Each command type has its own handler. Adding a fourth command needs both a handler
            // method and a subscription line here.
            messaging.Subscribe<SetAppStartAutoConnectSettingCmd>(SetAppStartAutoConnect);
            messaging.Subscribe<SetWiFiAutoConnectSettingCmd>(SetWiFiAutoConnect);
            messaging.Subscribe<SetAutoConnectGatewaySettingCmd>(SetAutoConnectGateway);
        }
    }
}
