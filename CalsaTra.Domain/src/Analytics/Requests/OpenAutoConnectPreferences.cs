/*
 * Records opening Auto-connect preferences. It has no label, only a category and a constant
 * action.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class OpenAutoConnectPreferences : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Open Auto-connect preferences";
        public override string Label => null;
    }
}
