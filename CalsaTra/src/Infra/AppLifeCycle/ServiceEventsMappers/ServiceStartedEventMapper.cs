/*
 * Through EventMapperBase, subscribes to the service's ServiceStartedEvent messages and
 * republishes each one on the app bus as ServiceIsRunningEvent.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Service;
using CalsaTra.Infra.EventsFromService;
using ServiceEvent = CalsaTra.ServiceContracts.AppLifecycle.ServiceStartedEvent;
using DomainEvent = CalsaTra.Domain2.Service.ServiceIsRunningEvent;

namespace CalsaTra.Infra.AppLifeCycle.ServiceEventsMappers
{
    public class ServiceStartedEventMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public ServiceStartedEventMapper(IEvents events, IMessagingServer serviceEvents):
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// No data from the incoming message is carried over.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent();
    }
}
