/*
 * Passes each threat block setting change to the app by rebuilding it as the contract message and
 * sending it.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.ThreatBlock;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.ThreatBlock
{
    /// <summary>
    /// Relays threat block setting changes to the app, with IsForced.
    /// </summary>
    public class ThreatBlockSettingChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<ThreatBlockSettingChangedEvent>
    {
        public ThreatBlockSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(ThreatBlockSettingChangedEvent e)
        {
            // Written with its ServiceContracts path because the bare name in IListen already
            // names the imported event; NewValue and IsForced carry over unchanged.
            var message = new ServiceContracts.Settings.ServiceMessages.ThreatBlockSettingChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced,
            };

            return Send(message);
        }
    }
}
