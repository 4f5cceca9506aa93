/*
 * Turns each favorite gateways change raised in the service into the matching contract message and
 * sends it to the app.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.FavoriteGateways;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.FavoriteGateways
{
    /// <summary>
    /// Relays the favorite gateway identifiers to the app whenever they change.
    /// </summary>
    public class FavoriteGatewaysSettingChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<FavoriteGatewaysSettingChangedEvent>
    {
        public FavoriteGatewaysSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(FavoriteGatewaysSettingChangedEvent e)
        {
            // The bare name in IListen already names the imported event, so the outgoing message
            // is written with its ServiceContracts path; both fields carry over unchanged.
            var message = new ServiceContracts.Settings.ServiceMessages.FavoriteGatewaysSettingChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            return Send(message);
        }
    }
}
