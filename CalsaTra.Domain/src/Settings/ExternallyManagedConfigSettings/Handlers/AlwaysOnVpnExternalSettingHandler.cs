/*
 * Binds the external config key "AlwaysOnVpn" to the always-on VPN setting, leaving value handling
 * to the shared boolean handler base.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.AlwaysOnVpn;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class AlwaysOnVpnExternalSettingHandler: BoolExternalSettingHandlerBase<IAlwaysOnVpnSetting>
    {
        public AlwaysOnVpnExternalSettingHandler(IAlwaysOnVpnSetting alwaysOnVpnSetting, ILog log): base(alwaysOnVpnSetting, log)
        {
        }

        public override string SettingKey => "AlwaysOnVpn";
    }
}
