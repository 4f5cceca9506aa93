/*
 * Onboarding event for entering an organization ID; the constructor flag picks the successful or
 * unsuccessful label, while category and action stay fixed.
 */
using System;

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
