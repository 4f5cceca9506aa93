/*
 * State event reporting always-on as on, with no remaining time.
 */
namespace CalsaTra.Domain.AlwaysOnVpn.Events
{
    public class AlwaysOnVpnTemporaryTurnOffAllowedEvent : AlwaysOnVpnStateEventBase
    {
        public AlwaysOnVpnTemporaryTurnOffAllowedEvent(bool isForced) : base(true, isForced) { }
    }
}
