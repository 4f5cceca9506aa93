/*
 * Binds the external key KillSwitch to the kill switch setting. Parsing and overwriting the
 * boolean are inherited from BoolExternalSettingHandlerBase.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.KillSwitch;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class KillSwitchExternalSettingHandler : BoolExternalSettingHandlerBase<IIsKillSwitchEnabledSetting>
    {
        public KillSwitchExternalSettingHandler(
            IIsKillSwitchEnabledSetting isKillSwitchEnabledSetting, ILog log) : base(isKillSwitchEnabledSetting, log)
        {
        }

        public override string SettingKey => "KillSwitch";
    }
}
