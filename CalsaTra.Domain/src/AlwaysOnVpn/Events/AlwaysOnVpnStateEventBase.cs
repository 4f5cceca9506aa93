/*
 * Base for always-on state events: whether it is on, whether it is forced, and an optional
 * remaining time that defaults to null.
 */
using System;

namespace CalsaTra.Domain.AlwaysOnVpn.Events
{
    public abstract class AlwaysOnVpnStateEventBase
    {
        public bool IsOn { get; }
        public bool IsForced { get; }
        public TimeSpan? TimeLeft { get; }

        protected AlwaysOnVpnStateEventBase(bool isOn, bool isForced, TimeSpan? timeLeft = null)
        {
            IsOn = isOn;
            IsForced = isForced;
            TimeLeft = timeLeft;
        }
    }
}
