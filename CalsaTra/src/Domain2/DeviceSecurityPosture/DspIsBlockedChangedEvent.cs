/*
 * Event carrying the new boolean blocked state for device security posture.
 */
namespace CalsaTra.Domain2.DeviceSecurityPosture;

public class DspIsBlockedChangedEvent
{
    public DspIsBlockedChangedEvent(bool newValue)
    {
        NewValue = newValue;
    }

    public bool NewValue { get; }
}
