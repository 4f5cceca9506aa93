/*
 * Forwards each change of the VPN notifications setting to the app, mapped onto the contract
 * message of the same name.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.VpnNotifications;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.VpnNotifications
{
    /// <summary>
    /// Relays changes of the VPN notifications setting to the app, with IsForced.
    /// </summary>
    public class AreVpnNotificationsEnabledChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<AreVpnNotificationsEnabledChangedEvent>
    {
        public AreVpnNotificationsEnabledChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(AreVpnNotificationsEnabledChangedEvent e)
        {
            // The full ServiceContracts path keeps this type apart from the imported event of the
            // same name; its two fields take the event's values unchanged.
            var message = new ServiceContracts.Settings.ServiceMessages.AreVpnNotificationsEnabledChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            return Send(message);
        }
    }
}
