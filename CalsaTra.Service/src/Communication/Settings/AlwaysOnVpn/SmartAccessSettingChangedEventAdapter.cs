using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings.SmartAccess;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings.ServiceMessages.SmartAccess;
using SmartAccessDnsNameChangedEvent = CalsaTra.Domain.Settings.SmartAccess.SmartAccessDnsNameChangedEvent;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    /// <summary>
    /// Relays the smart access DNS name and whether the organisation enables smart access at all.
    /// </summary>
    public class SmartAccessSettingChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<SmartAccessDnsNameChangedEvent>,
        IListen<UserCentralizedSettingsChangedEvent>
    {
        public SmartAccessSettingChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient) { }

        public Task Handle(SmartAccessDnsNameChangedEvent e)
        {
            var message = new ServiceContracts.Settings.ServiceMessages.SmartAccess.SmartAccessDnsNameChangedEvent
            {
                NewValue = e.NewValue.HasValue
                    ? new SmartAccessInfo
                    {
                        SmartAccessName = e.NewValue.Value.SmartAccessName,
                        SmartAccessFqdn = e.NewValue.Value.SmartAccessFqdn
                    }.ToSerializableOption()
                    : SerializableOption<SmartAccessInfo>.None,
                IsForced = e.IsForced,
            };

            return Send(message);
        }

        /// <summary>
        /// Only the smart access switch is forwarded, off when the server sent none; other
        /// centralized settings have their own adapters.
        /// </summary>
        public Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            return Send(new SmartAccessRemoteSettingChangedEvent
            {
                SmartAccessEnabled = e.UserCentralizedSettings.SmartAccess?.Enabled == true
            });
        }
    }
}
