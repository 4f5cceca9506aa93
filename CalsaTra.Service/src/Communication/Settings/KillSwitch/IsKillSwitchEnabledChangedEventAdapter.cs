/*
 * Forwards each kill switch setting change raised inside the service to the app as its contract
 * message.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.KillSwitch;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.KillSwitch
{
    /// <summary>
    /// Relays kill switch setting changes to the app, with IsForced.
    /// </summary>
    public class IsKillSwitchEnabledChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<IsKillSwitchEnabledChangedEvent>
    {
        public IsKillSwitchEnabledChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(IsKillSwitchEnabledChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.IsKillSwitchEnabledChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            // The task from the base class's Send is returned rather than awaited here, so the
            // caller of Handle waits on the send itself.
            return Send(message);
        }
    }
}
