/*
 * Turns the service's MFA configuration event into the domain event. The IEvents and
 * IMessagingServer received by the constructor go to EventMapperBase, and this class only supplies
 * the conversion in Make.
 */
using System.Linq;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.User;
using CalsaTra.Infra.EventsFromService;
using ServiceMfaConfigurationChangedEvent = CalsaTra.ServiceContracts.User.ServiceMessages.MfaConfigurationChangedEvent;

namespace CalsaTra.Infra.User.ServiceEventsMappers
{
    public class MfaConfigurationChangedEventMapper
        : EventMapperBase<ServiceMfaConfigurationChangedEvent, MfaConfigurationChangedEvent>
    {
        public MfaConfigurationChangedEventMapper(IEvents events, IMessagingServer serviceEvents)
            : base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Each item goes through MapHelper.Map, and ToList builds the result at once, so the event
        /// holds a finished list. IsFetchedOnline is copied as is. A null item collection makes
        /// Select throw ArgumentNullException, and an item with an unmapped Method throws
        /// NotImplementedException.
        /// </summary>
        protected override MfaConfigurationChangedEvent Make(ServiceMfaConfigurationChangedEvent source)
        {
            return new MfaConfigurationChangedEvent(
                source.MfaConfigurationItems.Select(MapHelper.Map).ToList(), source.IsFetchedOnline);
        }
    }
}
