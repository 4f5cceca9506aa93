/*
 * Converts the service's supportability-changed message into the domain event of the same name.
 * The service level enum is translated to the domain level enum.
 */
using System;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.AppVersioning;
using CalsaTra.Infra.EventsFromService;
using DomainEvent = CalsaTra.Domain2.AppVersioning.AppSupportabilityInfoChangedEvent;
using ServiceEvent = CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.AppSupportabilityInfoChangedEvent;
using ServiceLevel = CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.SupportabilityLevel;
using DomainLevel = CalsaTra.Domain2.AppVersioning.SupportabilityLevel;

namespace CalsaTra.Infra.AppVersioning.ServiceEventsMappers
{
    public class AppSupportabilityInfoChangedEventMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        public AppSupportabilityInfoChangedEventMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        protected override DomainEvent Make(ServiceEvent source) => new DomainEvent(Map(source.Level));

        /// <summary>
        /// Each of the three known service levels maps to the domain level of the same name. Any
        /// other value, such as a level added on the service side, throws NotImplementedException
        /// inside Make, so no domain event is published for it.
        /// </summary>
        private static DomainLevel Map(ServiceLevel level) => level switch
            {
                ServiceLevel.Supported => DomainLevel.Supported,
                ServiceLevel.Warning => DomainLevel.Warning,
                ServiceLevel.Critical => DomainLevel.Critical,
                _ => throw new NotImplementedException($"Could not map {level}, to {typeof(DomainLevel)}")
            };
    }
}
