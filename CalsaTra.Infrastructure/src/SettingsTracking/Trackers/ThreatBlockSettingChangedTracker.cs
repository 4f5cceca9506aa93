/*
 * Tracks the boolean from ThreatBlockSettingChangedEvent, and the base class drops repeats and
 * raises SettingChanged.
 */
using CalsaTra.Domain.Settings.ThreatBlock;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class ThreatBlockSettingChangedTracker : SettingChangedTrackerBase<ThreatBlockSettingChangedEvent, bool>
    {
        public override string SettingIdentifier => "threat_block";
    }
}
