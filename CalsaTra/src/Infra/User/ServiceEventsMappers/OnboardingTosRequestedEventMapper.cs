/*
 * Maps the service's TosRequestedEvent to a new, empty domain TosRequestedEvent. EventMapperBase,
 * given the constructor's IEvents and IMessagingServer, uses Make for the conversion.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using ServiceEventTosRequested = CalsaTra.ServiceContracts.User.ServiceMessages.TosRequestedEvent;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    public class OnboardingTosRequestedEventMapper
        : EventMapperBase<ServiceEventTosRequested, Domain2.User.TosRequestedEvent>
    {
        public OnboardingTosRequestedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// The source carries nothing that is copied, so only the arrival of the message is passed
        /// on.
        /// </summary>
        protected override Domain2.User.TosRequestedEvent Make(ServiceEventTosRequested source)
        {
            return new Domain2.User.TosRequestedEvent();
        }
    }
}
