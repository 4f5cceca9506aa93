using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Serialization;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    /// <summary>
    /// Relays the chosen VPN protocol to the app. The selection goes through MapHelper, so a value
    /// without a case there is not sent.
    /// </summary>
    public class VpnProtocolSettingChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<VpnProtocolSettingChangedEvent>
    {
        public VpnProtocolSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(VpnProtocolSettingChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.VpnProtocolSettingChangedEvent
            {
                NewValue = e.NewValue.HasValue
                    ? MapHelper.Map(e.NewValue.Value).ToSerializableOption()
                    : SerializableOption<ServiceContracts.Settings.VpnProtocolSettingSelection>.None,
                IsForced = e.IsForced,
            };

            return Send(message);
        }
    }
}
