/*
 * Always-on VPN state event with IsOn false and no time left.
 */
namespace CalsaTra.Domain2.AlwaysOnVpn.Events;

public class AlwaysOnVpnCurrentlyIsOffEvent : AlwaysOnVpnStateEventBase
{
    public AlwaysOnVpnCurrentlyIsOffEvent(bool isForced) : base(false, isForced) { }
}
