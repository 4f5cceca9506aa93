/*
 * Listens for domain events that list forceable setting changes not yet acknowledged, and sends
 * them through the messaging client as the matching service-contract event. Each listed domain
 * event is matched by runtime type against four domain setting events. It is copied into the
 * contract event of the same kind, with NewValue cast to SerializableOption<bool> and IsForced
 * kept, and then wrapped with ForceableSettingWrapper. These four contract types are the same ones
 * the acknowledgement listener unwraps on the way back. Any other event type throws
 * NotImplementedException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Settings;
using CalsaTra.Domain.Settings.Acknowledgement;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;
using IForceableSettingChangedEvent = CalsaTra.Domain.Settings.IForceableSettingChangedEvent;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class NotAcknowledgedForceableSettingsChangedEventAdapter : ServiceMessageAdapterBase,
        IListen<CalsaTra.Domain.Settings.Acknowledgement.NotAcknowledgedForceableSettingsChangedEvent>
    {
        public NotAcknowledgedForceableSettingsChangedEventAdapter(IMessagingClient messagingClient) 
            : base(messagingClient) { }

        public Task Handle(CalsaTra.Domain.Settings.Acknowledgement.NotAcknowledgedForceableSettingsChangedEvent e)
        {
            // ToArray wraps every event before Send is called, so one unsupported event means no
            // message is sent at all. An empty list sends a message with an empty array.
            return Send(
                new ServiceContracts.Settings.ServiceMessages.NotAcknowledgedForceableSettingsChangedEvent
                {
                    NotAcknowledgedEvents = e.NotAcknowledgedEvents.Select(c => Wrap(c)).ToArray()
                });
        }

        /// <summary>
        /// Type tests run in order and the first match wins. Each branch builds a fresh contract
        /// event and then wraps it.
        /// </summary>
        private ForceableSettingWrapper Wrap(CalsaTra.Domain.Settings.IForceableSettingChangedEvent fs)
        {
            if (fs is CalsaTra.Domain.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent e)
                return ForceableSettingWrapper.Wrap(new AlwaysOnVpnEnabledChangedEvent
                {
                    NewValue = (SerializableOption<bool>)e.NewValue,
                    IsForced = e.IsForced
                });
            if (fs is CalsaTra.Domain.Settings.LanAccess.LanAccessSettingChangedEvent e2)
                return ForceableSettingWrapper.Wrap(new LanAccessSettingChangedEvent()
                {
                    NewValue = (SerializableOption<bool>)e2.NewValue,
                    IsForced = e2.IsForced
                });
            if (fs is CalsaTra.Domain.Settings.ThreatBlock.ThreatBlockSettingChangedEvent e3)
                return ForceableSettingWrapper.Wrap(new ThreatBlockSettingChangedEvent()
                {
                    NewValue = (SerializableOption<bool>)e3.NewValue,
                    IsForced = e3.IsForced
                });
            if (fs is CalsaTra.Domain.Settings.ThreatProtection.ThreatProtectSettingChangedEvent e4)
                return ForceableSettingWrapper.Wrap(new ThreatProtectSettingChangedEvent()
                {
                    NewValue = (SerializableOption<bool>)e4.NewValue,
                    IsForced = e4.IsForced
                });

            throw new NotImplementedException(
                $"Tried to acknowledge not supported setting {fs.GetType()}.");
        }
    }
}
