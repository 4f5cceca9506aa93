/*
 * Binds the external config key "AutoConnectOnUntrustedWiFi" to the Wi-Fi auto-connect setting,
 * leaving value handling and the forced flag to the shared boolean handler base.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.WiFiAutoConnect;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class AutoConnectOnUntrustedWiFiExternalSettingHandler :
        BoolExternalSettingHandlerBase<IIsWiFiAutoConnectEnabledSetting>
    {
        public AutoConnectOnUntrustedWiFiExternalSettingHandler(
            IIsWiFiAutoConnectEnabledSetting isWiFiAutoConnectEnabledSetting,
            ILog log) : base(isWiFiAutoConnectEnabledSetting, log)
        {
        }

        public override string SettingKey => "AutoConnectOnUntrustedWiFi";
    }
}
