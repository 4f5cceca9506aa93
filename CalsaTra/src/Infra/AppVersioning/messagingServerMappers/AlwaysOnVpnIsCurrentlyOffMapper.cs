/*
 * Through EventMapperBase, republishes each AlwaysOnVpnIsCurrentlyOffEvent from the service as the
 * domain AlwaysOnVpnCurrentlyIsOffEvent.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.AlwaysOnVpn.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnIsCurrentlyOffEvent;
using DomainEvent = CalsaTra.Domain2.AlwaysOnVpn.Events.AlwaysOnVpnCurrentlyIsOffEvent;

namespace CalsaTra.Infra.AppVersioning.messagingServerMappers
{
    public class AlwaysOnVpnIsCurrentlyOffMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public AlwaysOnVpnIsCurrentlyOffMapper(IEvents events, IMessagingServer messagingServer) : base(events, messagingServer)
        {
        }

        /// <summary>
        /// Only IsForced is carried into the domain event.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent(source.IsForced);
    }
}
