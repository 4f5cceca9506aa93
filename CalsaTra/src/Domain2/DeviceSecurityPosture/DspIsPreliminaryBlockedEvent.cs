/*
 * Event carrying a new boolean value for the preliminary blocked state.
 */
namespace CalsaTra.Domain2.DeviceSecurityPosture;

public class DspIsPreliminaryBlockedEvent
{
    public DspIsPreliminaryBlockedEvent(bool newValue)
    {
        NewValue = newValue;
    }

    public bool NewValue { get; }
}
