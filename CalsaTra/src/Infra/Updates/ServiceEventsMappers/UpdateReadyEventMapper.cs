/*
 * Turns the service's update-ready message into the domain update-ready event, rebuilding the
 * update details as a domain UpdateInfo.
 */
#nullable enable

namespace CalsaTra.Infra.Updates.ServiceEventsMappers
{
    public class UpdateReadyEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateReadyEvent, CalsaTra.Domain2.Updates.UpdateReadyEvent>
    {
        public UpdateReadyEventMapper(
            CalsaTra.Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override CalsaTra.Domain2.Updates.UpdateReadyEvent Make(CalsaTra.ServiceContracts.Update.ServiceMessages.UpdateReadyEvent source)
        {
            // Only Title and WillBeForcedIn are copied from the service's UpdateInfo into a new
            // domain UpdateInfo.
            return new CalsaTra.Domain2.Updates.UpdateReadyEvent(new CalsaTra.Domain2.Updates.UpdateInfo(source.UpdateInfo.Title, source.UpdateInfo.WillBeForcedIn));
        }
    }
}
