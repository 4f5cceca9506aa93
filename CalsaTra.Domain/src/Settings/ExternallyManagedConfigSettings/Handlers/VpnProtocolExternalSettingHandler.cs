/*
 * Maps an external VPN protocol string to a VpnProtocolSettingSelection. It applies that selection
 * with the conflict the setting reports for it, passing the forced flag. Unknown names are only
 * logged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class VpnProtocolExternalSettingHandler : IExternalSettingHandler
    {
        private readonly IVpnProtocolSetting _vpnProtocolSetting;
        private readonly ILog _log;

        /// <summary>
        /// Keys are matched with the dictionary's default case-sensitive comparer, so "automatic"
        /// is not recognized.
        /// </summary>
        private readonly Dictionary<string, VpnProtocolSettingSelection> _supportedProtocols =
            new Dictionary<string, VpnProtocolSettingSelection>
            {
                {"Automatic", VpnProtocolSettingSelection.Auto},
                {"ValsaLia", VpnProtocolSettingSelection.ValsaLia},
                {"OpenVPN_TCP", VpnProtocolSettingSelection.OpenVpnTcp},
                {"OpenVPN_UDP", VpnProtocolSettingSelection.OpenVpnUdp}
            };

        public VpnProtocolExternalSettingHandler(IVpnProtocolSetting vpnProtocolSetting, ILog log)
        {
            _vpnProtocolSetting = vpnProtocolSetting;
            _log = log;
        }

        public string SettingKey => "VPNProtocol";

        public async Task Apply(string valueString, bool isForced)
        {
            // Surrounding whitespace and double quotes are stripped first, so "\"ValsaLia\""
            // resolves to ValsaLia.
            valueString = valueString.Trim().Trim('"');
            // The conflict is computed for the chosen selection before SetVpnProtocol is called,
            // then passed along with the forced flag.
            if (_supportedProtocols.ContainsKey(valueString))
                await _vpnProtocolSetting.SetVpnProtocol(_supportedProtocols[valueString],
                    _vpnProtocolSetting.GetConflict(_supportedProtocols[valueString]), isForced);
            else _log.Warn("Could not set vpn protocol setting");
        }

        public Task RemoveForcedLocallyFlag()
        {
            return _vpnProtocolSetting.RemoveForcedLocallyFlag();
        }
    }
}
