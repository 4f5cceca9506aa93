/*
 * Reports the outcome of the terms-of-service onboarding step, agreed or declined.
 */
namespace CalsaTra.Domain.User.Events
{
    public class TosCompletedEvent : OnboardingStepCompletedBaseEvent
    {
        public TosCompletedEvent(bool isAgreedTo) : base(isAgreedTo)
        {
        }
    }
}
