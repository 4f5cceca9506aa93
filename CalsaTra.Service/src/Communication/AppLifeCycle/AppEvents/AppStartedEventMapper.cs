/*
 * Converts the app's started contract message into the domain AppStartedEvent, which
 * ResendServiceMessagingDecorator listens for; the base class handles subscribing and publishing.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.Service.Communication.AppMessagesHandling;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.AppLifeCycle.AppEvents
{
    public class AppStartedEventMapper : AppMessageMapperBase<ServiceContracts.AppLifecycle.AppStartedEvent, AppStartedEvent>
    {
        public AppStartedEventMapper(IEvents events, IMessagingServer messagingServer) : base(events, messagingServer)
        {
        }

        protected override AppStartedEvent Make(ServiceContracts.AppLifecycle.AppStartedEvent a)
        {
            // No fields are read from the message; each call yields a new empty event.
            return new AppStartedEvent();
        }
    }
}
