/*
 * Common base for events that ask for an onboarding step; carries no data.
 */
namespace CalsaTra.Domain.User.Events
{
    public abstract class OnboardingRequestedBaseEvent
    {
        protected OnboardingRequestedBaseEvent() { }
    }
}
