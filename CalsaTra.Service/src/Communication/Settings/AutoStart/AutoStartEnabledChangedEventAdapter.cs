/*
 * Handle turns each domain event into the service contract message with the same fields and sends
 * it through the base class.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.AutoStart;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.AutoStart
{
    /// <summary>
    /// Relays changes of the start-with-the-system setting to the app, with IsForced.
    /// </summary>
    public class AutoStartEnabledChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<AutoStartEnabledChangedEvent>
    {
        public AutoStartEnabledChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        /// <summary>
        /// NewValue and IsForced are copied unchanged, so the app can tell a forced change from the
        /// user's own choice.
        /// </summary>
        public Task Handle(AutoStartEnabledChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.AutoStartEnabledChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            // Returns the send task, so the event handler waits for the message to go out.
            return Send(message);
        }
    }
}
