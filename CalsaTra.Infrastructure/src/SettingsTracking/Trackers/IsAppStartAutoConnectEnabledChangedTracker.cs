/*
 * Tracks the boolean from IsAppStartAutoConnectEnabledChangedEvent, relying on the base class to
 * drop repeated values and raise SettingChanged.
 */
using CalsaTra.Domain.Settings.AppStartAutoConnect;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class IsAppStartAutoConnectEnabledChangedTracker : SettingChangedTrackerBase<IsAppStartAutoConnectEnabledChangedEvent, bool>
    {
        public override string SettingIdentifier => "auto_connect_app_launch";
    }
}
