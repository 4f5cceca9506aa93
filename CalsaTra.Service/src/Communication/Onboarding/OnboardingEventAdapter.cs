/*
 * Forwards domain onboarding-request events to the app as service messages. Handle receives each
 * OnboardingRequestedBaseEvent, Map picks the contract message by the event's runtime type, and
 * Send from the adapter base delivers it.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Messaging;
using CalsaTra.ServiceContracts.User.ServiceMessages;

namespace CalsaTra.Service.Communication.Onboarding
{
    public class OnboardingEventAdapter : ServiceMessageAdapterBase, IListen<OnboardingRequestedBaseEvent>
    {
        public OnboardingEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(OnboardingRequestedBaseEvent e)
        {
            return Send(Map(e));
        }

        /// <summary>
        /// Only privacy-policy and terms requests have arms. Any other subclass throws before Send
        /// is called, so the exception reaches Handle's caller and nothing is sent.
        /// </summary>
        private IServiceMessage Map(OnboardingRequestedBaseEvent e)
        {
            return e switch
            {
                CalsaTra.Domain.User.Events.PrivacyPolicyRequestedEvent => new ServiceContracts.User.ServiceMessages.PrivacyPolicyRequestedEvent(),
                CalsaTra.Domain.User.Events.TosRequestedEvent => new ServiceContracts.User.ServiceMessages.TosRequestedEvent(),
                // Allows for graceful termination if Domain service contract was not updated in the meantime
                _ => throw new System.NotImplementedException("Got unknown " + "OnboardingEvent" + " " + e.GetType().Name + ".")
            };
        }
    }
}
