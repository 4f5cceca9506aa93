/*
 * Records turning launch-on-login on or off under the general category. The constructor fixes the
 * label from the enabled flag, and Action stays the same for both states.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class LaunchAppOnLoginSettingChanged : AnalyticEventBase
    {
        public LaunchAppOnLoginSettingChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled launch app on login";
            }
            else
            {
                Label = "Disabled launch app on login";
            }
        }

        public override string Category => "General";
        public override string Action => "Launch app on login";
        public override string Label { get; }
    }
}
