/*
 * Records opening VPN Protocol preferences. It has no label, only a category and a constant
 * action.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class OpenVpnProtocolPreferences : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Open VPN Protocol preferences";
        public override string Label => null;
    }
}
