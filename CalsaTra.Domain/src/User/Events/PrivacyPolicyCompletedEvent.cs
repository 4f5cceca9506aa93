/*
 * Reports the outcome of the privacy-policy onboarding step, agreed or declined.
 */
namespace CalsaTra.Domain.User.Events
{
    public class PrivacyPolicyCompletedEvent : OnboardingStepCompletedBaseEvent
    {
        public PrivacyPolicyCompletedEvent(bool isAgreedTo) : base(isAgreedTo)
        {
        }
    }
}
