/*
 * Analytics event for showing preferences: Preferences category, fixed action text, null label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowPreferencesScreen : AnalyticEventBase
    {
        public override string Category => "Preferences";

        public override string Action => "Show Preferences";

        public override string Label => null;
    }
}
