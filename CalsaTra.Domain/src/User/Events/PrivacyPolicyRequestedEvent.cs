/*
 * Requests the privacy-policy onboarding step; the event carries no data.
 */
namespace CalsaTra.Domain.User.Events
{
    public class PrivacyPolicyRequestedEvent : OnboardingRequestedBaseEvent
    {
        public PrivacyPolicyRequestedEvent() { }
    }
}
