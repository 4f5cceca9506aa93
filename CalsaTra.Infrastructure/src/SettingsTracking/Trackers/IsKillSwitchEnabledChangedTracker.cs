/*
 * Tracks the boolean from IsKillSwitchEnabledChangedEvent, and the base class drops repeats and
 * raises SettingChanged.
 */
using CalsaTra.Domain.Settings.KillSwitch;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class IsKillSwitchEnabledChangedTracker : SettingChangedTrackerBase<IsKillSwitchEnabledChangedEvent, bool>
    {
        public override string SettingIdentifier => "kill_switch";
    }
}
