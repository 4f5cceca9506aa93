/*
 * Binds the external key AutoLaunchOnStartup to the auto-start setting.
 * BoolExternalSettingHandlerBase handles parsing and applying the boolean value.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.AutoStart;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class AutoLaunchOnStartupExternalSettingHandler : BoolExternalSettingHandlerBase<IIsAutoStartEnabledSetting>
    {
        public AutoLaunchOnStartupExternalSettingHandler(IIsAutoStartEnabledSetting isAutoStartEnabledSetting, ILog log) : base(
            isAutoStartEnabledSetting, log)
        {
        }

        public override string SettingKey => "AutoLaunchOnStartup";
    }
}
