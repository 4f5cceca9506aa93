/*
 * State event with IsOn true, carrying the time left as a required value.
 */
using System;

namespace CalsaTra.Domain2.AlwaysOnVpn.Events;

public class AlwaysOnVpnTemporaryTurnOffDeniedEvent : AlwaysOnVpnStateEventBase
{
    public AlwaysOnVpnTemporaryTurnOffDeniedEvent(TimeSpan timeLeft, bool isForced) : base(true, isForced, timeLeft) { }
}
