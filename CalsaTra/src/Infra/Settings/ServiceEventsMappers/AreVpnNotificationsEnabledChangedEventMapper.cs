/*
 * Converts the service's VPN-notifications change message into its domain event through the Make
 * step the shared mapper base uses; the constructor only hands the events sink and messaging
 * server to that base.
 */
using CalsaTra.ServiceContracts.Serialization;
using ServiceMessages = CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class AreVpnNotificationsEnabledChangedEventMapper : CalsaTra.Infra.EventsFromService.EventMapperBase<ServiceMessages.AreVpnNotificationsEnabledChangedEvent, Domain2.Settings.VpnNotifications.AreVpnNotificationsEnabledChangedEvent>
    {
        public AreVpnNotificationsEnabledChangedEventMapper(
            Common.Domain.Events.IEvents events,
            CalsaTra.Infra.EventsFromService.IMessagingServer serviceEvents
            ) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.VpnNotifications.AreVpnNotificationsEnabledChangedEvent Make(ServiceMessages.AreVpnNotificationsEnabledChangedEvent source)
        {
            // Same conversion as the other boolean settings: NewValue becomes an option via
            // ConvertToOption<bool>, and IsForced is copied as is.
            return new Domain2.Settings.VpnNotifications.AreVpnNotificationsEnabledChangedEvent(source.NewValue.ConvertToOption<bool>(), source.IsForced);
        }
    }
}
