/*
 * State event reporting always-on as on, carrying a required remaining time and a forced flag.
 */
using System;

namespace CalsaTra.Domain.AlwaysOnVpn.Events
{
    public class AlwaysOnVpnTemporaryTurnOffDeniedEvent : AlwaysOnVpnStateEventBase
    {
        public AlwaysOnVpnTemporaryTurnOffDeniedEvent(TimeSpan timeLeft, bool isForced)
            : base(isOn: true, isForced, timeLeft)
        { }
    }
}
