/*
 * State event with IsOn true and no remaining time given.
 */
namespace CalsaTra.Domain2.AlwaysOnVpn.Events;

public class AlwaysOnVpnTemporaryTurnOffAllowedEvent : AlwaysOnVpnStateEventBase
{
    public AlwaysOnVpnTemporaryTurnOffAllowedEvent(bool isForced) : base(true, isForced) { }
}
