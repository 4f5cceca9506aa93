/*
 * State event with IsOn true and a non-null time left supplied by the caller.
 */
using System;

namespace CalsaTra.Domain2.AlwaysOnVpn.Events;

public class AlwaysOnVpnTemporaryTurnedOffEvent : AlwaysOnVpnStateEventBase
{
    public AlwaysOnVpnTemporaryTurnedOffEvent(TimeSpan timeLeft, bool isForced) : base(true, isForced, timeLeft) { }
}
