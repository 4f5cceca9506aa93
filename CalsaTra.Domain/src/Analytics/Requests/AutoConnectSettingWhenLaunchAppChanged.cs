/*
 * Records turning auto-connect at app launch on or off. The constructor picks one of two fixed
 * labels from the enabled flag, and the label never changes after that.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class AutoConnectSettingWhenLaunchAppChanged : AnalyticEventBase
    {
        public AutoConnectSettingWhenLaunchAppChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled when app launches";
            }
            else
            {
                Label = "Disabled when app launches";
            }
        }

        public override string Category => "Auto-connect";
        public override string Action => "When app launches";
        public override string Label { get; }
    }
}
