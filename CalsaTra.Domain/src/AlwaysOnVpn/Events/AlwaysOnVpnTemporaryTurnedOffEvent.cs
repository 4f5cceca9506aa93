/*
 * State event that passes a required remaining time and a forced flag to the base state.
 */
using System;

namespace CalsaTra.Domain.AlwaysOnVpn.Events
{
    public class AlwaysOnVpnTemporaryTurnedOffEvent : AlwaysOnVpnStateEventBase
    {
        public AlwaysOnVpnTemporaryTurnedOffEvent(TimeSpan timeLeft, bool isForced)
            : base(isOn: true, isForced, timeLeft)
        { }
    }
}
