/*
 * Converts the service's MfaForcedUserRemoteSettingChangedEvent into the domain event of the same
 * name, copying only IsForced. The constructor's IEvents and IMessagingServer go to
 * EventMapperBase, which uses Make for the conversion.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using ServiceMfaForcedEvent = CalsaTra.ServiceContracts.User.ServiceMessages.MfaForcedUserRemoteSettingChangedEvent;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    public class MfaForcedUserRemoteSettingChangedEventMapper
        : EventMapperBase<ServiceMfaForcedEvent, MfaForcedUserRemoteSettingChangedEvent>
    {
        public MfaForcedUserRemoteSettingChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        protected override MfaForcedUserRemoteSettingChangedEvent Make(ServiceMfaForcedEvent source)
        {
            return new MfaForcedUserRemoteSettingChangedEvent(source.IsForced);
        }
    }
}
