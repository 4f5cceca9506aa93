/*
 * Tracks the boolean from AlwaysOnVpnEnabledChangedEvent, and the base class drops repeats and
 * raises SettingChanged.
 */
using CalsaTra.Domain.Settings.AlwaysOnVpn;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class AlwaysOnVpnEnabledChangedTracker : SettingChangedTrackerBase<AlwaysOnVpnEnabledChangedEvent, bool>
    {
        public override string SettingIdentifier => "always_on_vpn";
    }
}
