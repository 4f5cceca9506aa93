/*
 * Immutable base for always-on VPN state events; subclasses fix IsOn and pass an optional
 * TimeLeft, which defaults to null.
 */
using System;
using CalsaTra.Common.Domain.Events;

namespace CalsaTra.Domain2.AlwaysOnVpn.Events;

public abstract class AlwaysOnVpnStateEventBase
{
    protected AlwaysOnVpnStateEventBase(bool isOn, bool isForced, TimeSpan? timeLeft = null)
    {
        IsOn = isOn;
        IsForced = isForced;
        TimeLeft = timeLeft;
    }

    public bool IsOn { get; }
    public bool IsForced { get; }
    public TimeSpan? TimeLeft { get; }
}
