/*
 * Analytics event for showing onboarding: Onboarding category, fixed action text, null label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowOnboardingScreen : AnalyticEventBase
    {
        public override string Category => "Onboarding";

        public override string Action => "Show Onboarding";

        public override string Label => null;
    }
}
