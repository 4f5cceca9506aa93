/*
 * Turns the service's message about the remote auto-update user setting into the domain event,
 * passing along whether automatic updates are enabled.
 */
#nullable enable

namespace CalsaTra.Infra.Updates
{
    public class UpdatesUserRemoteSettingChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<CalsaTra.ServiceContracts.Update.ServiceMessages.UpdatesUserRemoteSettingChangedEvent, CalsaTra.Domain2.Updates.UpdatesUserRemoteSettingChangedEvent>
    {
        public UpdatesUserRemoteSettingChangedEventMapper(
            CalsaTra.Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override CalsaTra.Domain2.Updates.UpdatesUserRemoteSettingChangedEvent Make(CalsaTra.ServiceContracts.Update.ServiceMessages.UpdatesUserRemoteSettingChangedEvent source)
        {
            // AutoUpdatesEnabled is the only field read from the source and is handed to the
            // domain event unchanged.
            return new CalsaTra.Domain2.Updates.UpdatesUserRemoteSettingChangedEvent(source.AutoUpdatesEnabled);
        }
    }
}
