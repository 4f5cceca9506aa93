/*
 * Receives acknowledge-settings-change commands from the messaging server and hands the
 * acknowledged settings to the settings acknowledgement component through RunOnMainThread. Each
 * wrapped setting in the command is matched by its full type name against four contract event
 * types, unwrapped as that type, then converted to the matching domain event. Subscribe registers
 * Acknowledge as the command handler. A setting whose type name matches none of the four makes the
 * whole command fail with NotImplementedException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.Acknowledgement;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;

namespace CalsaTra.Service.Communication.Settings.Acknowledgement
{
    public class SettingsAcknowledgementCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        /// <summary>
        /// Domain component that receives the converted events; it is set once in the constructor.
        /// </summary>
        private readonly ISettingsAcknowledgement _settingsAcknowledgement;

        public SettingsAcknowledgementCommandsListener(ISettingsAcknowledgement settingsAcknowledgement,
            IMainThread mainThread,
            ILog log,
            IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _settingsAcknowledgement = settingsAcknowledgement;
        }

        public Task Acknowledge(AcknowledgeSettingsChangeCmd cmd)
        {
            // Conversion runs inside the delegate given to RunOnMainThread, not before the call.
            // ToArray builds the full array first, so one unsupported setting stops the whole
            // batch before Acknowledge is called.
            return RunOnMainThread(() => _settingsAcknowledgement.Acknowledge(
                cmd.AcknowledgedSettings.Select(s => Unwrap(s)).ToArray()), nameof(Acknowledge));
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<AcknowledgeSettingsChangeCmd>(Acknowledge);
        }

        /// <summary>
        /// Matching compares strings, so the wrapper's FullTypeName must equal the contract type's
        /// full name exactly, namespace included; a name that differs only in case or namespace
        /// falls through to the exception.
        /// </summary>
        private CalsaTra.Domain.Settings.IForceableSettingChangedEvent Unwrap(ForceableSettingWrapper fs)
        {
            string t = fs.FullTypeName;

            if (Is<AlwaysOnVpnEnabledChangedEvent>(t))
                return ToDomain(ForceableSettingWrapper.Unwrap<AlwaysOnVpnEnabledChangedEvent>(fs));
            if (Is<LanAccessSettingChangedEvent>(t))
                return ToDomain(ForceableSettingWrapper.Unwrap<LanAccessSettingChangedEvent>(fs));
            if (Is<ThreatBlockSettingChangedEvent>(t))
                return ToDomain(ForceableSettingWrapper.Unwrap<ThreatBlockSettingChangedEvent>(fs));
            if (Is<ThreatProtectSettingChangedEvent>(t))
                return ToDomain(ForceableSettingWrapper.Unwrap<ThreatProtectSettingChangedEvent>(fs));

            throw new NotImplementedException(
                $"Tried to map not supported setting {fs.GetType()}.");
        }

        private static bool Is<T>(string fullName)
        {
            // Ordinal string equality against the CLR full name of T.
            return typeof(T).FullName == fullName;
        }

        /// <summary>
        /// Each branch copies IsForced, converts NewValue with ConvertToOption, and always passes
        /// false as the third constructor argument.
        /// </summary>
        private CalsaTra.Domain.Settings.IForceableSettingChangedEvent ToDomain(IForceableSettingChangedEvent st)
        {
            if (st is AlwaysOnVpnEnabledChangedEvent e)
                return new CalsaTra.Domain.Settings.AlwaysOnVpn.AlwaysOnVpnEnabledChangedEvent(e.NewValue.ConvertToOption(),
                    e.IsForced, false);
            if (st is LanAccessSettingChangedEvent e2)
                return new CalsaTra.Domain.Settings.LanAccess.LanAccessSettingChangedEvent(e2.NewValue.ConvertToOption(),
                    e2.IsForced, false);
            if (st is ThreatBlockSettingChangedEvent e3)
                return new CalsaTra.Domain.Settings.ThreatBlock.ThreatBlockSettingChangedEvent(e3.NewValue.ConvertToOption(), e3.IsForced, false);
            if (st is ThreatProtectSettingChangedEvent e4)
                return new CalsaTra.Domain.Settings.ThreatProtection.ThreatProtectSettingChangedEvent(e4.NewValue.ConvertToOption(), e4.IsForced, false);

            throw new NotImplementedException($"Tried to map not supported setting {st.GetType()}.");
        }
    }
}
