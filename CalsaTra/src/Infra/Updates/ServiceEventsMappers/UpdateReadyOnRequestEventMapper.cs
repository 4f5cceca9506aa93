/*
 * Turns the service's update-ready-on-request message into its domain event, building the update
 * details the same way as the plain update-ready mapper.
 */
#nullable enable

namespace CalsaTra.Infra.Updates.ServiceEventsMappers
{
    public class UpdateReadyOnRequestEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateReadyOnRequestEvent, CalsaTra.Domain2.Updates.UpdateReadyOnRequestEvent>
    {
        public UpdateReadyOnRequestEventMapper(
            CalsaTra.Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override CalsaTra.Domain2.Updates.UpdateReadyOnRequestEvent Make(CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateReadyOnRequestEvent source)
        {
            // Copies Title and WillBeForcedIn into a new domain UpdateInfo; any other fields of
            // the service UpdateInfo are not read here.
            return new CalsaTra.Domain2.Updates.UpdateReadyOnRequestEvent(new CalsaTra.Domain2.Updates.UpdateInfo(source.UpdateInfo.Title, source.UpdateInfo.WillBeForcedIn));
        }
    }
}
