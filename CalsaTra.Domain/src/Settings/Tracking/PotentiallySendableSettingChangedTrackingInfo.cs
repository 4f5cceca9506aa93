/*
 * Pairs a setting change record with whether it may be sent; SettingsTracking stores unsendable
 * records as well but transmits only sendable ones.
 */
namespace CalsaTra.Domain.Settings.Tracking
{
    public class PotentiallySendableSettingChangedTrackingInfo
    {
        public PotentiallySendableSettingChangedTrackingInfo(SettingChangedTrackingInfo info, bool isSendable)
        {
            Info = info;
            IsSendable = isSendable;
        }

        public SettingChangedTrackingInfo Info { get; }

        public bool IsSendable { get; }
    }
}
