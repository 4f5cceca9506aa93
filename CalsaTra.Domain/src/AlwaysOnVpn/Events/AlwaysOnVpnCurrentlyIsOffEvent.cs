/*
 * State event reporting always-on as off.
 */
namespace CalsaTra.Domain.AlwaysOnVpn.Events
{
    public class AlwaysOnVpnCurrentlyIsOffEvent : AlwaysOnVpnStateEventBase
    {
        public AlwaysOnVpnCurrentlyIsOffEvent(bool isForced) : base(false, isForced) { }
    }
}
