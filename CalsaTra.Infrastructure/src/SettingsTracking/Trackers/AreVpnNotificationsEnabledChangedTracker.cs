/*
 * Tracks the boolean from AreVpnNotificationsEnabledChangedEvent, letting the base class drop
 * repeated values and raise SettingChanged.
 */
using CalsaTra.Domain.Settings.VpnNotifications;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class AreVpnNotificationsEnabledChangedTracker : SettingChangedTrackerBase<AreVpnNotificationsEnabledChangedEvent, bool>
    {
        public override string SettingIdentifier => "status_notifications";
    }
}
