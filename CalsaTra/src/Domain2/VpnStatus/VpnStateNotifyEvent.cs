/*
 * Wraps a VpnStateChangedEvent unchanged in a distinct event type, so it can be published
 * separately.
 */
using CalsaTra.Domain2.Vpn.Events;

namespace CalsaTra.Domain2.VpnStatus;

public class VpnStateNotifyEvent
{
    public VpnStateNotifyEvent(VpnStateChangedEvent vpnStateChangedEvent)
    {
        VpnStateChangedEvent = vpnStateChangedEvent;
    }

    public VpnStateChangedEvent VpnStateChangedEvent { get; }
}
