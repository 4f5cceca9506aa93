/*
 * Through EventMapperBase, republishes each DspIsPreliminaryBlockedEvent from the service as the
 * domain event of the same name.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.DeviceSecurityPosture;
using CalsaTra.Infra.EventsFromService;
using DomainEvent = CalsaTra.Domain2.DeviceSecurityPosture.DspIsPreliminaryBlockedEvent;
using ServiceEvent = CalsaTra.ServiceContracts.DeviceSecurityPosture.ServiceMessages.DspIsPreliminaryBlockedEvent;

namespace CalsaTra.Infra.DeviceSecurityPosture.ServiceEventsMappers
{
    public class DspIsPreliminaryBlockedEventMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public DspIsPreliminaryBlockedEventMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// NewValue is passed through unchanged.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent(source.NewValue);
    }
}
