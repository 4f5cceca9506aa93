/*
 * Forwards four auto-connect domain events to the messaging client as service-contract messages
 * with the same names, one Handle per event type. Two handlers copy NewValue and IsForced straight
 * across. The trusted-networks handler flattens the network data into lists of strings. The
 * gateway handler maps a nested optional gateway into nested serializable options. Each Handle
 * builds one message and returns the Task from Send.
 */
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.AppStartAutoConnect;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings.TrustedNetworks;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Domain.WiFi.TrustEvaluation;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.Service.Communication.Settings.AutoConnect
{
    public class AutoConnectEventsAdapter : ServiceMessageAdapterBase,
        IListen<AutoConnectTrustedNetworksChangedEvent>,
        IListen<IsAppStartAutoConnectEnabledChangedEvent>,
        IListen<IsWiFiAutoConnectEnabledChangedEvent>,
        IListen<AutoConnectToGatewayChangedEvent>
    {
        public AutoConnectEventsAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(AutoConnectTrustedNetworksChangedEvent e)
        {
            // If NewValue is present, the local networks are copied into a list and each remote
            // network is reduced to its Ssid. If NewValue is absent, NewValue becomes None but
            // RemoteWiFiSsids becomes an empty list, so only NewValue tells the two cases apart.
            // The cast gives both branches of the conditional the type Option<List<string>>. For
            // example, local networks [A, B] and one remote network with Ssid C give NewValue
            // Some([A, B]) and RemoteWiFiSsids [C].
            var message = new ServiceContracts.Settings.ServiceMessages.AutoConnectTrustedNetworksChangedEvent
            {
                NewValue = e.NewValue.HasValue ? (Option<System.Collections.Generic.List<string>>)e.NewValue.Value.LocalNetworks.ToList() : Option<System.Collections.Generic.List<string>>.None,
                IsForced = e.IsForced,
                RemoteWiFiSsids = e.NewValue.HasValue ? 
                    e.NewValue.Value.RemoteNetworks.Select(n => n.Ssid).ToList() : 
                    System.Linq.Enumerable.Empty<string>().ToList()
            };
            return Send(message);
        }

        public Task Handle(IsAppStartAutoConnectEnabledChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.IsAppStartAutoConnectEnabledChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced
            };
            return Send(message);
        }

        public Task Handle(IsWiFiAutoConnectEnabledChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.IsWiFiAutoConnectEnabledChangedEvent
            {
                NewValue = e.NewValue,
                IsForced = e.IsForced
            };
            return Send(message);
        }

        public Task Handle(AutoConnectToGatewayChangedEvent e)
        {
            // This keeps all three states of the doubly optional value. An absent outer value
            // gives the outer None. A present outer value with an absent inner one gives
            // Some(None). If both are present, the result is Some(Some(g)), where g is the gateway
            // converted by MapHelper.Map.
            var message = new ServiceContracts.Settings.ServiceMessages.AutoConnectToGatewayChangedEvent
            {
                NewValue = e.NewValue.HasValue
                    ? (e.NewValue.Value.HasValue
                        ? MapHelper.Map(e.NewValue.Value.Value).ToSerializableOption()
                        : SerializableOption<ServiceContracts.Gateways.Gateway>.None)
                        .ToSerializableOption()
                    : SerializableOption<SerializableOption<ServiceContracts.Gateways.Gateway>>.None,
                IsForced = e.IsForced
            };
            return Send(message);
        }
    }
}
