/*
 * One saved acknowledgement, holding the event type's full name and its acknowledged value.
 */
namespace CalsaTra.Domain.Settings.Acknowledgement
{
    public class SavedAcknowledgement
    {
        public object? AcknowledgedValue { get; set; } = null;
        public string ForceableSettingChangedEventName { get; set; }
    }
}
