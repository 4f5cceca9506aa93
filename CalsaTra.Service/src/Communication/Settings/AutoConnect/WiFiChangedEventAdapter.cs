/*
 * Forwards each CurrentWiFiStatusChangedEvent to the messaging client as a WiFiChangedEvent. The
 * event's Ssid goes into NewValue, IsTrusted is copied across, and Handle returns the Task from
 * Send.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.WiFi.TrustEvaluation;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;
using CalsaTra.Service.Communication.ServiceEvents;

namespace CalsaTra.Service.Communication.Settings.AutoConnect
{
    public class WiFiChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<CurrentWiFiStatusChangedEvent>
    {
        public WiFiChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }
        
        public Task Handle(CurrentWiFiStatusChangedEvent e)
        {
            var message = new WiFiChangedEvent
            {
                NewValue = e.Ssid,
                IsTrusted = e.IsTrusted
            };
            return Send(message);
        }
    }
}
