/*
 * Maps the service's MustSetupMfaCmd message to a new domain MustSetupMfaCmd. No field of the
 * source is read, so only the message's arrival is passed on.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using ServiceMustSetupMfaEvent = CalsaTra.ServiceContracts.User.ServiceMessages.MustSetupMfaCmd;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    public class MustSetupMfaEventMapper : EventMapperBase<ServiceMustSetupMfaEvent, MustSetupMfaCmd>
    {
        public MustSetupMfaEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Returns a fresh instance for every incoming message.
        /// </summary>
        protected override MustSetupMfaCmd Make(ServiceMustSetupMfaEvent source)
        {
            return new MustSetupMfaCmd();
        }
    }
}
