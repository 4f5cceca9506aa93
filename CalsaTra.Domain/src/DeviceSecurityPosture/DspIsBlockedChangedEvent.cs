/*
 * Two events carrying a blocked flag: one for the preliminary instruction from LoadFromApi, the
 * other for the state taken from the repository or an evaluation.
 */
namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public class DspIsPreliminaryBlockedEvent
    {
        public DspIsPreliminaryBlockedEvent(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }

    public class DspIsBlockedChangedEvent
    {
        public DspIsBlockedChangedEvent(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }
}
