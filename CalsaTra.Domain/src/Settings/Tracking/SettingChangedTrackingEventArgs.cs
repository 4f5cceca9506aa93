/*
 * Event payload a tracker raises on change; SettingsTracking converts the Option back to the info
 * and sends nothing when that yields null.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.Tracking
{
    public class SettingChangedTrackingEventArgs
    {
        public SettingChangedTrackingEventArgs(Option<PotentiallySendableSettingChangedTrackingInfo> eventInfo)
        {
            EventInfo = eventInfo;
        }

        public Option<PotentiallySendableSettingChangedTrackingInfo> EventInfo { get; }
    }
}
