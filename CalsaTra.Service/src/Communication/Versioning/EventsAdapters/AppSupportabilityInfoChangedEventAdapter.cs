/*
 * Relays a change in app supportability to the app. Handle builds the contract event with the
 * level converted by the private Map, then hands it to the base adapter's Send. Map runs while the
 * message object is being built, so an unmappable level throws before Send is ever reached.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppVersioning;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Versioning.EventsAdapters
{
    /// <summary>
    /// Tells the app about supportability changes, converting Level to its contract counterpart.
    /// </summary>
    class AppSupportabilityInfoChangedEventAdapter : ServiceMessageAdapterBase, IListen<AppSupportabilityInfoChangedEvent>
    {
        public AppSupportabilityInfoChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(AppSupportabilityInfoChangedEvent e)
        {
            // Level is the only property set from the domain event.
            return Send(new CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.AppSupportabilityInfoChangedEvent()
            {
                Level = Map(e.Level)
            });
        }

        /// <summary>
        /// Supported, Warning and Critical map one to one. Any other value throws, so nothing
        /// is sent for it.
        /// </summary>
        private CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.SupportabilityLevel Map(CalsaTra.Domain.Api.Models.SupportabilityLevel level)
        {
            // For example, Warning becomes the contract Warning. A value cast from an integer that
            // matches none of the three named members reaches the discard arm and throws.
            return level switch
            {
                CalsaTra.Domain.Api.Models.SupportabilityLevel.Supported => CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.SupportabilityLevel.Supported,
                CalsaTra.Domain.Api.Models.SupportabilityLevel.Warning => CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.SupportabilityLevel.Warning,
                CalsaTra.Domain.Api.Models.SupportabilityLevel.Critical => CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.SupportabilityLevel.Critical,

                _ => throw new NotImplementedException($"Could not map {level}, to {typeof(CalsaTra.ServiceContracts.AppVersioning.ServiceMessages.SupportabilityLevel)}")
            };
        }
    }
}
