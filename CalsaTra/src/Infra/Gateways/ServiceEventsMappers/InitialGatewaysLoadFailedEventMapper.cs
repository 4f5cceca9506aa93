using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Gateways;
using CalsaTra.Infra.EventsFromService;
using ServiceInitialGatewaysLoadFailedEvent = CalsaTra.ServiceContracts.Gateways.InitialGatewaysLoadFailedEvent;

namespace CalsaTra.Infra.Gateways.ServiceEventsMappers
{
    /// <summary>
    /// Tells the app the service could not load the first gateway list; no data is carried over.
    /// </summary>
    public class InitialGatewaysLoadFailedEventMapper
        : EventMapperBase<ServiceInitialGatewaysLoadFailedEvent, InitialGatewaysLoadFailedEvent>
    {
        public InitialGatewaysLoadFailedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override InitialGatewaysLoadFailedEvent Make(ServiceInitialGatewaysLoadFailedEvent source)
        {
            return new InitialGatewaysLoadFailedEvent();
        }
    }
}
