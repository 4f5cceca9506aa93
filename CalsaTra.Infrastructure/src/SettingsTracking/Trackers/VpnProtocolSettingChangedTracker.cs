/*
 * Tracks the VPN protocol selection as a private MappedProtocol value, so the base class compares
 * and reports mapped values rather than the selection itself.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class VpnProtocolSettingChangedTracker : SettingChangedTrackerBase<VpnProtocolSettingChangedEvent, VpnProtocolSettingSelection>
    {
        private enum MappedProtocol
        {
            Unknown,
            Auto,
            OpenvpnUdp,
            OpenvpnTcp,
            Valsalia,
        }

        private readonly ILog _log;

        public VpnProtocolSettingChangedTracker(ILog log)
        {
            _log = log;
        }

        public override string SettingIdentifier => "protocol";

        protected override object ExtractEquatableValue(VpnProtocolSettingSelection newValue)
        {
            return Map(newValue);
        }

        /// <summary>
        /// Known selections map one to one, and every other selection is logged and becomes
        /// Unknown.
        /// </summary>
        private MappedProtocol Map(VpnProtocolSettingSelection value)
        {
            switch (value)
            {
                case VpnProtocolSettingSelection.Auto:
                    return MappedProtocol.Auto;
                case VpnProtocolSettingSelection.ValsaLia:
                    return MappedProtocol.Valsalia;
                case VpnProtocolSettingSelection.OpenVpnTcp:
                    return MappedProtocol.OpenvpnTcp;
                case VpnProtocolSettingSelection.OpenVpnUdp:
                    return MappedProtocol.OpenvpnUdp;
                default:
                    return HandleUnmapped(value);
            }
        }

        /// <summary>
        /// Since all unsupported selections become Unknown, a different unsupported selection
        /// following another one equals the stored value, so it is logged but not reported.
        /// </summary>
        private MappedProtocol HandleUnmapped(VpnProtocolSettingSelection vpnProtocol)
        {
            _log.Error($"Got unsupported VPN protocol {vpnProtocol}");
            return MappedProtocol.Unknown;
        }
    }
}
