/*
 * Binds the external key StatusNotifications to the VPN notifications setting. Boolean parsing and
 * overwriting come from BoolExternalSettingHandlerBase.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.VpnNotifications;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class StatusNotificationsExternalSettingHandler : BoolExternalSettingHandlerBase<IAreVpnNotificationsEnabledSetting>
    {
        public StatusNotificationsExternalSettingHandler(IAreVpnNotificationsEnabledSetting areVpnNotificationsEnabledSetting, ILog log) : base(
            areVpnNotificationsEnabledSetting, log)
        {
        }

        public override string SettingKey => "StatusNotifications";
    }
}
