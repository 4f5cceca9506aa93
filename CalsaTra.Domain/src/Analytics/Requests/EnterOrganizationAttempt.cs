/*
 * Records an organization ID entry attempt under the onboarding category. The outcome flag chooses
 * between a successful label and an unsuccessful label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class EnterOrganizationAttempt : AnalyticEventBase
    {
        public EnterOrganizationAttempt(bool successful)
        {
            Label = successful ? "Enter organization ID successful" : "Enter organization ID unsuccessful";
        }

        public override string Category => "Onboarding";
        public override string Action => "Enter organization ID";
        public override string Label { get; }
    }
}
