/*
 * Requests the terms-of-service onboarding step; the event carries no data.
 */
namespace CalsaTra.Domain.User.Events
{
    public class TosRequestedEvent : OnboardingRequestedBaseEvent
    {
        public TosRequestedEvent() { }
    }
}
