/*
 * Maps the service's PrivacyPolicyRequestedEvent to the domain event of the same name. The using
 * alias takes the bare name for the contract type, so the domain type is written with its
 * Domain2.User prefix.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using PrivacyPolicyRequestedEvent = CalsaTra.ServiceContracts.User.ServiceMessages.PrivacyPolicyRequestedEvent;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    internal class OnboardingPrivacyPolicyRequestedEventMapper
        : EventMapperBase<PrivacyPolicyRequestedEvent, Domain2.User.PrivacyPolicyRequestedEvent>
    {
        public OnboardingPrivacyPolicyRequestedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// No field of source is read; an empty domain event is produced each time.
        /// </summary>
        protected override Domain2.User.PrivacyPolicyRequestedEvent Make(PrivacyPolicyRequestedEvent source)
        {
            return new Domain2.User.PrivacyPolicyRequestedEvent();
        }
    }
}
