/*
 * Onboarding event for showing the onboarding screen; it has no label, so only category and action
 * appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowOnboardingScreen : AnalyticEventBase
    {
        public override string Category => "Onboarding";
        public override string Action => "Show Onboarding";
        public override string Label => null;
    }
}
