/*
 * Converts the app's shutting-down contract message into the domain AppIsShuttingDownEvent; the
 * base class subscribes at construction and publishes each result through IEvents.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.Service.Communication.AppMessagesHandling;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.AppLifeCycle.AppEvents
{
    public class AppIsShuttingDownEventMapper : AppMessageMapperBase<ServiceContracts.AppLifecycle.AppIsShuttingDownEvent, AppIsShuttingDownEvent>
    {
        public AppIsShuttingDownEventMapper(IEvents events, IMessagingServer messagingServer) : base(events, messagingServer)
        {
        }

        protected override AppIsShuttingDownEvent Make(ServiceContracts.AppLifecycle.AppIsShuttingDownEvent a)
        {
            // Nothing is copied from the message; each call returns a fresh empty event.
            return new AppIsShuttingDownEvent();
        }
    }
}
