using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using ServiceContracts = CalsaTra.ServiceContracts.Repository.RepositoryInaccessibleEvent;
using DomainEvent = CalsaTra.Repository.RepositoryInaccessibleEvent;

namespace CalsaTra.Infra.Gateways.ServiceEventsMappers
{
    /// <summary>
    /// Turns the service's repository-inaccessible message into the app's event of the same name,
    /// passing the file name list unchanged to subscribers.
    /// </summary>
    public class RepositoryInaccessibleEventMapper : EventMapperBase<ServiceContracts, DomainEvent>
    {
        public RepositoryInaccessibleEventMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        protected override DomainEvent Make(ServiceContracts source) => new DomainEvent(source.FullFileNames);
    }
}
