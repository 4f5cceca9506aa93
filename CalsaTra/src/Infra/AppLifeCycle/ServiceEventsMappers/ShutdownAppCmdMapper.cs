/*
 * Through EventMapperBase, turns each ShutdownAppCmd from the service into the shell's own
 * ShutdownAppCmd on the app event bus.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.Shell;
using ServiceEvent = CalsaTra.ServiceContracts.AppLifecycle.ShutdownAppCmd;
using DomainEvent = CalsaTra.Shell.ShutdownAppCmd;

namespace CalsaTra.Infra.AppLifeCycle.ServiceEventsMappers
{
    public class ShutdownAppCmdMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public ShutdownAppCmdMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// The incoming message is not read.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent();
    }
}
