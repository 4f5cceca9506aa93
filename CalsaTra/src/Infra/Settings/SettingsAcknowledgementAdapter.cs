/*
 * Sends the application's acknowledgement of forceable setting changes to the service as one
 * AcknowledgeSettingsChangeCmd. Each domain event is matched by its concrete type, rebuilt as the
 * corresponding service contract event and then wrapped. This reverses what
 * NotAcknowledgedForceableSettingsChangedEventMapper does when the service's list arrives.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain2.Settings.Acknowledgement;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using IForceableSettingChangedEvent = CalsaTra.Domain2.Settings.Acknowledgement.IForceableSettingChangedEvent;

namespace CalsaTra.Infra.Settings
{
    public class SettingsAcknowledgementAdapter : ISettingsAcknowledgement
    {
        private readonly IMessagingClient _messagingClient;

        public SettingsAcknowledgementAdapter(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }


        /// <summary>
        /// Not async: Select and ToArray run before Command is called, so an unsupported event type
        /// throws from this call itself rather than giving a faulted task, and nothing is sent. An
        /// empty sequence sends a command with an empty array.
        /// </summary>
        public Task Acknowledge(IEnumerable<IForceableSettingChangedEvent> acknowledged)
        {
            return _messagingClient.Command(new AcknowledgeSettingsChangeCmd
            {
                AcknowledgedSettings = acknowledged
                    .Select(st => Wrap(st))
                    .ToArray()
            });
        }

        /// <summary>
        /// Each case builds the contract event for the same setting kind with the new value and
        /// forced flag, then hands it to ForceableSettingWrapper.Wrap.
        /// </summary>
        private ForceableSettingWrapper Wrap(IForceableSettingChangedEvent st)
        {
            switch (st)
            {
                case Domain2.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent setting:
                    // The domain option is cast explicitly to SerializableOption<bool>, the type
                    // the contract's NewValue field expects.
                    return ForceableSettingWrapper.Wrap(new ServiceContracts.Settings.ServiceMessages.AlwaysOnVpnEnabledChangedEvent
                    {
                        NewValue = (SerializableOption<bool>)setting.NewValue,
                        IsForced = setting.IsForced
                    });
                case Domain2.Settings.LanAccess.LanAccessSettingChangedEvent setting:
                    return ForceableSettingWrapper.Wrap(new ServiceContracts.Settings.ServiceMessages.LanAccessSettingChangedEvent
                    {
                        NewValue = (SerializableOption<bool>)setting.NewValue,
                        IsForced = setting.IsForced
                    });
                case Domain2.Settings.ThreatBlock.ThreatBlockSettingChangedEvent setting:
                    return ForceableSettingWrapper.Wrap(new ServiceContracts.Settings.ServiceMessages.ThreatBlockSettingChangedEvent
                    {
                        NewValue = (SerializableOption<bool>)setting.NewValue,
                        IsForced = setting.IsForced
                    });
                case Domain2.Settings.ThreatProtect.ThreatProtectSettingChangedEvent setting:
                    return ForceableSettingWrapper.Wrap(new ServiceContracts.Settings.ServiceMessages.ThreatProtectSettingChangedEvent
                    {
                        NewValue = (SerializableOption<bool>)setting.NewValue,
                        IsForced = setting.IsForced
                    });
                default:
                    throw new System.NotImplementedException($"Tried to map not supported setting {st.GetType()}.");
            }
        }
    }
}
