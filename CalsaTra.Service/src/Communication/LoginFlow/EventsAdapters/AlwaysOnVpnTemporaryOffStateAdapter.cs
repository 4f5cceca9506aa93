/*
 * Turns domain always-on VPN temporary-off state events into service messages for the inherited
 * Send. Handle accepts any event derived from the shared base. Map chooses the contract message by
 * the event's runtime type, and EndsAtUtc turns the optional remaining time into an end moment
 * using the injected clock.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;
using CalsaTra.ServiceContracts.Messaging;
using IListen = CalsaTra.Common.Domain.Events.IListen<CalsaTra.Domain.AlwaysOnVpn.Events.AlwaysOnVpnStateEventBase>;
namespace CalsaTra.Service.Communication.LoginFlow.EventsAdapters
{
    public class AlwaysOnVpnTemporaryOffStateAdapter : ServiceMessageAdapterBase, IListen
    {
        private readonly IDateTime _dateTime;

        public AlwaysOnVpnTemporaryOffStateAdapter(IMessagingClient messagingClient, IDateTime dateTime) : 
            base(messagingClient)
        {
            _dateTime = dateTime;
        }

        /// <summary>
        /// Map runs before Send, so an unmapped event type throws here and nothing is sent.
        /// </summary>
        public Task Handle(AlwaysOnVpnStateEventBase e) => Send(Map(e));

        private IServiceMessage Map(AlwaysOnVpnStateEventBase e)
        {
            switch (e)
            {
                // Both imported namespaces define this type name, so the domain and contract types
                // are fully qualified to avoid an ambiguous reference.
                case CalsaTra.Domain.AlwaysOnVpn.Events.AlwaysOnVpnTemporaryTurnedOffEvent _:
                    return new ServiceContracts.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryTurnedOffEvent
                    {
                        IsForced = e.IsForced,
                        EndsAtUtc = EndsAtUtc(e)
                    };
                case AlwaysOnVpnTemporaryTurnOffDeniedEvent _:
                        return new AlwaysOnVpnTemporaryOffDeniedEvent
                        {
                            IsForced = e.IsForced,
                            EndsAtUtc = EndsAtUtc(e)
                        };
                // Allowed and currently-off messages carry only IsForced, with no end moment.
                case AlwaysOnVpnTemporaryTurnOffAllowedEvent _:
                        return new AlwaysOnVpnTemporaryOffAllowedEvent
                        {
                            IsForced = e.IsForced
                        };
                case AlwaysOnVpnCurrentlyIsOffEvent _:
                        return new AlwaysOnVpnIsCurrentlyOffEvent
                        {
                            IsForced = e.IsForced
                        };
                // Any other subtype of the base event throws NotImplementedException naming its
                // runtime type.
                default: throw new NotImplementedException($"Could not map {e.GetType()}");
            }
        }

        /// <summary>
        /// With Now at 10:00 and a TimeLeft of 15 minutes the result is 10:15; a null TimeLeft
        /// gives Now itself.
        /// </summary>
        private DateTime EndsAtUtc(AlwaysOnVpnStateEventBase e) => _dateTime.Now + (e.TimeLeft ?? TimeSpan.Zero);
    }
}
