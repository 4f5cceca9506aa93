/*
 * Binds AutoStartEnabledChangedEvent, which carries a bool, to the setting identifier
 * "launch_app_at_login" through SettingChangedTrackerBase.
 */
using CalsaTra.Domain.Settings.AutoStart;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class AutoStartEnabledChangedTracker : SettingChangedTrackerBase<AutoStartEnabledChangedEvent, bool>
    {
        public override string SettingIdentifier => "launch_app_at_login";
    }
}
