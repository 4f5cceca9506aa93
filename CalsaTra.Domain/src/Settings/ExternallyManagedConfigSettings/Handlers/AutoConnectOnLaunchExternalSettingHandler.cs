/*
 * Binds the external key AutoConnectOnLaunch to the app-start auto-connect setting.
 * BoolExternalSettingHandlerBase parses and applies the boolean value.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.AppStartAutoConnect;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class AutoConnectOnLaunchExternalSettingHandler : BoolExternalSettingHandlerBase<
        IIsAppStartAutoConnectEnabledSetting>
    {
        public AutoConnectOnLaunchExternalSettingHandler(
            IIsAppStartAutoConnectEnabledSetting isAppStartAutoConnectEnabledSetting, ILog log) : base(
            isAppStartAutoConnectEnabledSetting, log)
        {
        }

        public override string SettingKey => "AutoConnectOnLaunch";
    }
}
