/*
 * Through EventMapperBase, republishes each DspIsBlockedChangedEvent from the service as the
 * domain DspIsBlockedChangedEvent.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.DeviceSecurityPosture;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.DeviceSecurityPosture.ServiceMessages.DspIsBlockedChangedEvent;
using DomainEvent = CalsaTra.Domain2.DeviceSecurityPosture.DspIsBlockedChangedEvent;

namespace CalsaTra.Infra.DeviceSecurityPosture.ServiceEventsMappers
{
    public class DspIsBlockedChangedEventMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public DspIsBlockedChangedEventMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// NewValue is passed through unchanged.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent(source.NewValue);
    }
}
