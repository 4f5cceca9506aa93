/*
 * Value of a changed setting plus the identifier of that setting, sent to the tracking API alone
 * or in bulk.
 */
namespace CalsaTra.Domain.Settings.Tracking
{
    public class SettingChangedTrackingInfo
    {
        public SettingChangedTrackingInfo(object value, string settingIdentifier)
        {
            Value = value;
            SettingIdentifier = settingIdentifier;
        }

        public object Value { get; }

        public string SettingIdentifier { get; }
    }
}
