/*
 * Binds the external config key "LanCentralAccess" to the LAN access setting, leaving value
 * handling to the shared boolean handler base.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.LanAccess;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class LanCentralAccessExternalSettingHandler : BoolExternalSettingHandlerBase<ILanAccessSetting>
    {
        public LanCentralAccessExternalSettingHandler(ILanAccessSetting lanAccessSetting, ILog log) : base(lanAccessSetting, log)
        {
        }

        public override string SettingKey => "LanCentralAccess";
    }
}
