/*
 * Base for onboarding-step outcomes, holding whether the user agreed at that step.
 */
namespace CalsaTra.Domain.User.Events
{
    public abstract class OnboardingStepCompletedBaseEvent
    {
        public OnboardingStepCompletedBaseEvent(bool isAgreedTo)
        {
            IsAgreedTo = isAgreedTo;
        }
        public bool IsAgreedTo { get; }
    }
}
