/*
 * Records turning auto-connect on untrusted WiFi on or off. The enabled flag picks one of two
 * fixed labels at construction, while Category and Action stay the same for both states.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class AutoConnectSettingWhenUntrustedWiFiChanged : AnalyticEventBase
    {
        public AutoConnectSettingWhenUntrustedWiFiChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled when using untrusted WiFi";
            }
            else
            {
                Label = "Disabled when using untrusted WiFi";
            }
        }

        public override string Category => "Auto-connect";
        public override string Action => "When using untrusted WiFi";
        public override string Label { get; }
    }
}
