/*
 * Tracks the boolean from IsWiFiAutoConnectEnabledChangedEvent, letting the base class drop
 * repeated values and raise SettingChanged.
 */
using CalsaTra.Domain.Settings.WiFiAutoConnect;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class IsWiFiAutoConnectEnabledChangedTracker : SettingChangedTrackerBase<IsWiFiAutoConnectEnabledChangedEvent, bool>
    {
        public override string SettingIdentifier => "auto_connect_untrusted_wifi";
    }
}
