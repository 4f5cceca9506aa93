/*
 * Data-free events that ask for the terms of service or the privacy policy.
 */
namespace CalsaTra.Domain2.User
{
    public abstract class OnboardingRequestedBaseEvent
    {
    }

    public class TosRequestedEvent : OnboardingRequestedBaseEvent
    {
    }

    public class PrivacyPolicyRequestedEvent : OnboardingRequestedBaseEvent
    {
    }
}
