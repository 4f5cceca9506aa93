/*
 * Converts the domain VpnStateChangedEvent into the contract event of the same name and sends it.
 * Handle passes each event through the public static Map. Map translates the state enum with a
 * private overload and copies connection details only when the domain event has them.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Vpn.ServiceMessages;
using VpnStateChangedEvent = CalsaTra.ServiceContracts.Vpn.ServiceMessages.VpnStateChangedEvent;

namespace CalsaTra.Service.Communication.Vpn.EventsAdapters
{
    public class VpnStateChangedEventAdapter : ServiceMessageAdapterBase,
        Common.Domain.Events.IListen<CalsaTra.Domain.Vpn.Events.VpnStateChangedEvent>
    {
        public VpnStateChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(CalsaTra.Domain.Vpn.Events.VpnStateChangedEvent e) => Send(Map(e));

        /// <summary>
        /// When the domain ConnectionInfo has no value, the contract ConnectionInfo is null.
        /// Otherwise its four fields are copied, and the protocol is converted by MapHelper.Map.
        /// </summary>
        public static VpnStateChangedEvent Map(CalsaTra.Domain.Vpn.Events.VpnStateChangedEvent e) => new VpnStateChangedEvent
        {
            ConnectionState = Map(e.State),
            ConnectionInfo = e.ConnectionInfo.HasValue
                ? new ConnectionInfo
                {
                    GatewayId = e.ConnectionInfo.Value.GatewayId,
                    DisplayName = e.ConnectionInfo.Value.DisplayName,
                    VpnProtocol = MapHelper.Map(e.ConnectionInfo.Value.VpnProtocol),
                    IsPreferredProtocol = e.ConnectionInfo.Value.IsPreferredProtocol                    
                }
                : null
        };

        private static VpnStateChangedEvent.State Map(VpnState state)
        {
            switch (state)
            {
                case VpnState.Connected:
                    return VpnStateChangedEvent.State.Connected;
                case VpnState.Disconnected:
                    return VpnStateChangedEvent.State.Disconnected;
                case VpnState.Connecting:
                    return VpnStateChangedEvent.State.Connecting;
                // A VpnState without a case here throws NotImplementedException, so Handle sends
                // nothing for it.
                default:
                    throw new NotImplementedException($"Got unknown VpnState {state}.");
            }
        }
    }
}
