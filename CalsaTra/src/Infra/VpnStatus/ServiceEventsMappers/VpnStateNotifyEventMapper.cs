/*
 * Converts the service's VpnStateNotifyEvent into the domain one. The nested state-change event is
 * mapped through MapHelper, and EventMapperBase does the wiring.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.VpnStatus;
using CalsaTra.Infra.EventsFromService;
using ServiceVpnStateNotifyEvent = CalsaTra.ServiceContracts.VpnStatus.ServiceMessages.VpnStateNotifyEvent;

namespace CalsaTra.Infra.VpnStatus.ServiceEventsMappers
{
    public class VpnStateNotifyEventMapper : EventMapperBase<ServiceVpnStateNotifyEvent, Domain2.VpnStatus.VpnStateNotifyEvent>
    {
        public VpnStateNotifyEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Wraps the result of MapHelper.Map for the nested VpnStateChangedEvent. An unmapped state
        /// or protocol inside it throws, and no notify event is produced.
        /// </summary>
        protected override Domain2.VpnStatus.VpnStateNotifyEvent Make(ServiceVpnStateNotifyEvent source)
        {
            return new Domain2.VpnStatus.VpnStateNotifyEvent(
                MapHelper.Map(source.VpnStateChangedEvent));
        }
    }
}
