/*
 * Maps each LAN access setting change event to the contract message of the same name and sends it
 * to the app.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.LanAccess;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.LanAccess
{
    /// <summary>
    /// Relays LAN access setting changes to the app, with IsForced.
    /// </summary>
    public class LanAccessSettingChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<LanAccessSettingChangedEvent>
    {
        /// <summary>
        /// The messaging client goes to the base class, whose Send this adapter uses to reach the
        /// app.
        /// </summary>
        public LanAccessSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(LanAccessSettingChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.LanAccessSettingChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            return Send(message);
        }
    }
}
