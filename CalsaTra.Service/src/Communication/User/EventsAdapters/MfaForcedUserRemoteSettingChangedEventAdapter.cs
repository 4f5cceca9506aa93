/*
 * Listens for changes to the user's centralized settings and passes a single flag to the app as a
 * contract message through the base adapter's Send.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.User.ServiceMessages;

namespace CalsaTra.Service.Communication.User.EventsAdapters
{
    /// <summary>
    /// Sends only whether two-factor authentication is enforced. Other centralized settings in the
    /// event are not forwarded.
    /// </summary>
    public class MfaForcedUserRemoteSettingChangedEventAdapter : ServiceMessageAdapterBase, IListen<UserCentralizedSettingsChangedEvent>
    {
        public MfaForcedUserRemoteSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            // This runs on every settings change event, even when the enforcement flag is
            // unchanged, so the app may receive the same IsForced value more than once.
            return Send(new ServiceContracts.User.ServiceMessages.MfaForcedUserRemoteSettingChangedEvent()
            {
                IsForced = e.UserCentralizedSettings.TwoFactorAuth.IsEnforced,
            });
        }
    }
}
