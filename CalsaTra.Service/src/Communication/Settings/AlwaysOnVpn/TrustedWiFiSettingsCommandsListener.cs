/*
 * Keeps the trusted Wi-Fi networks setting in step with two commands from the messaging server:
 * one adds an SSID and one removes an SSID. Each handler passes one Add or Remove call on the
 * shared setting to RunOnMainThread with its own name string.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.TrustedNetworks;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using CalsaTra.Service.Communication.AppMessagesHandling;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class TrustedWiFiSettingsCommandsListener : ExceptionLoggingContextualNcpListenerBase 
    {
        private readonly ITrustedNetworksSetting _trustedNetworksSetting;
        public TrustedWiFiSettingsCommandsListener(
            ITrustedNetworksSetting trustedNetworksSetting,
            IMainThread mainThread, 
            ILog log,
            IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _trustedNetworksSetting = trustedNetworksSetting;
        }

        public Task AddTrustedNetwork(AddTrustedNetworkCmd cmd)
        {
            // Only cmd.Ssid is passed on. What Add does with an SSID that is already present is
            // decided by the setting, not here.
            return RunOnMainThread(() => _trustedNetworksSetting.Add(cmd.Ssid), "AddTrustedNetwork");
        }

        public Task RemoveTrustedNetwork(RemoveTrustedNetworkCmd cmd)
        {
            // Mirrors AddTrustedNetwork: Remove gets the command's Ssid unchanged and runs through
            // RunOnMainThread.
            return RunOnMainThread(() => _trustedNetworksSetting.Remove(cmd.Ssid), "RemoveTrustedNetwork");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // Both subscriptions target the same setting field, so add and remove commands act on
            // one shared value.
            messaging.Subscribe<AddTrustedNetworkCmd>(AddTrustedNetwork);
            messaging.Subscribe<RemoveTrustedNetworkCmd>(RemoveTrustedNetwork);
        }
    }
}
