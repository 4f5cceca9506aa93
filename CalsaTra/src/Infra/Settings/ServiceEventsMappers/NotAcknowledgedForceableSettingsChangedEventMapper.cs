using System.Linq;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infra.EventsFromService;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Infra.Settings.ServiceEventsMappers
{
    public class NotAcknowledgedForceableSettingsChangedEventMapper
        : EventMapperBase<NotAcknowledgedForceableSettingsChangedEvent, Domain2.Settings.Acknowledgement.NotAcknowledgedForceableSettingsChangedEvent>
    {
        public NotAcknowledgedForceableSettingsChangedEventMapper(IEvents events, IMessagingServer serviceEvents) : base(events, serviceEvents)
        {
        }

        protected override Domain2.Settings.Acknowledgement.NotAcknowledgedForceableSettingsChangedEvent Make(NotAcknowledgedForceableSettingsChangedEvent source)
        {
            // ToArray maps every entry right away, so one unsupported entry stops the whole event
            // from being built.
            return new Domain2.Settings.Acknowledgement.NotAcknowledgedForceableSettingsChangedEvent(source.NotAcknowledgedEvents.Select(w => Unwrap(w)).ToArray());
        }

        private Domain2.Settings.Acknowledgement.IForceableSettingChangedEvent Unwrap(ForceableSettingWrapper fs)
        {
            // The wrapper names its payload type as a string, and the checks below compare that
            // string with each supported contract type.
            var name = fs.FullTypeName;
            if (Is<AlwaysOnVpnEnabledChangedEvent>(name)) return ToDomain(ForceableSettingWrapper.Unwrap<AlwaysOnVpnEnabledChangedEvent>(fs));
            if (Is<LanAccessSettingChangedEvent>(name)) return ToDomain(ForceableSettingWrapper.Unwrap<LanAccessSettingChangedEvent>(fs));
            if (Is<ThreatBlockSettingChangedEvent>(name)) return ToDomain(ForceableSettingWrapper.Unwrap<ThreatBlockSettingChangedEvent>(fs));
            if (Is<ThreatProtectSettingChangedEvent>(name)) return ToDomain(ForceableSettingWrapper.Unwrap<ThreatProtectSettingChangedEvent>(fs));
            throw new System.NotImplementedException($"Tried to map not supported setting {fs.GetType()}.");
        }

        /// <summary>
        /// Exact comparison with Type.FullName, so the namespace must match too, and a null name
        /// matches nothing.
        /// </summary>
        private static bool Is<T>(string fullName) => typeof(T).FullName == fullName;

        /// <summary>
        /// Public and static so the conversion can be used without a mapper instance; NewValue goes
        /// through ConvertToOption and IsForced is passed through unchanged.
        /// </summary>
        public static Domain2.Settings.Acknowledgement.IForceableSettingChangedEvent ToDomain(IForceableSettingChangedEvent fs)
        {
            switch (fs)
            {
                case AlwaysOnVpnEnabledChangedEvent e:
                    return new Domain2.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent(e.NewValue.ConvertToOption(), e.IsForced);
                case LanAccessSettingChangedEvent e:
                    return new Domain2.Settings.LanAccess.LanAccessSettingChangedEvent(e.NewValue.ConvertToOption(), e.IsForced);
                case ThreatBlockSettingChangedEvent e:
                    return new Domain2.Settings.ThreatBlock.ThreatBlockSettingChangedEvent(e.NewValue.ConvertToOption(), e.IsForced);
                case ThreatProtectSettingChangedEvent e:
                    return new Domain2.Settings.ThreatProtect.ThreatProtectSettingChangedEvent(e.NewValue.ConvertToOption(), e.IsForced);
                default:
                    // Adding a forceable setting needs a case here, a check in Unwrap and a case
                    // in the adapter's Wrap.
                    throw new System.NotImplementedException($"Tried to map not supported setting {fs.GetType()}.");
            }
        }
    }
}
