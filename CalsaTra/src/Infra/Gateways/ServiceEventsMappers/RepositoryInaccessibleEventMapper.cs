/*
 * Through EventMapperBase, republishes each RepositoryInaccessibleEvent from the service as the
 * repository domain event.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.Repository.RepositoryInaccessibleEvent;
using DomainEvent = CalsaTra.Repository.RepositoryInaccessibleEvent;

namespace CalsaTra.Infra.Gateways.ServiceEventsMappers
{
    public class RepositoryInaccessibleEventMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public RepositoryInaccessibleEventMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// FullFileNames is handed to the domain event as received.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent(source.FullFileNames);
    }
}
