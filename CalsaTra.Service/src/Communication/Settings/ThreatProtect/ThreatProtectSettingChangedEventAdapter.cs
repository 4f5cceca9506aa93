/*
 * Sends every threat protection setting change raised in the service on to the app as the matching
 * contract message.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.ThreatProtection;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.ThreatProtect
{
    /// <summary>
    /// Relays threat protection setting changes to the app, with IsForced.
    /// </summary>
    public class ThreatProtectSettingChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<ThreatProtectSettingChangedEvent>
    {
        public ThreatProtectSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        /// <summary>
        /// Called for each event this adapter listens to; it builds the contract message from
        /// NewValue and IsForced and returns the base class's send task.
        /// </summary>
        public Task Handle(ThreatProtectSettingChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.ThreatProtectSettingChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            return Send(message);
        }
    }
}
