/*
 * Converts the service's favorite-gateways change message into its domain event via the Make step
 * the shared mapper base uses.
 */
using System.Collections.Generic;
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class FavoriteGatewaysSettingChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.FavoriteGatewaysSettingChangedEvent, Domain2.Settings.FavoriteGateways.FavoriteGatewaysSettingChangedEvent>
    {
        public FavoriteGatewaysSettingChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.FavoriteGateways.FavoriteGatewaysSettingChangedEvent Make(ServiceMessages.FavoriteGatewaysSettingChangedEvent source)
        {
            // NewValue becomes an option of a string list through ConvertToOption, the same
            // List<string> shape that SettingsAdapter.Overwrite sends to the service; IsForced is
            // copied unchanged.
            return new Domain2.Settings.FavoriteGateways.FavoriteGatewaysSettingChangedEvent(
                source.NewValue.ConvertToOption<List<string>>(),
                source.IsForced);
        }
    }
}
