using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Update.ServiceMessages;

namespace CalsaTra.Service.Communication.User.EventsAdapters
{
    /// <summary>
    /// Sends only whether automatic updates are enabled for the organisation; a setting the server
    /// did not send counts as off. Other centralized settings in the event are not forwarded.
    /// </summary>
    public class UpdatesUserRemoteSettingChangedEventAdapter : ServiceMessageAdapterBase, IListen<UserCentralizedSettingsChangedEvent>
    {
        public UpdatesUserRemoteSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            return Send(new UpdatesUserRemoteSettingChangedEvent
            {
                AutoUpdatesEnabled = e.UserCentralizedSettings.AutoUpdates?.Enabled == true
            });
        }
    }
}
