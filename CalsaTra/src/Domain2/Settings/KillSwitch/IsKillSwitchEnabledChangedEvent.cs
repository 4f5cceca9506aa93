/*
 * Optional boolean setting event on the plain base, with a forced flag.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.KillSwitch;

public class IsKillSwitchEnabledChangedEvent : SettingChangedEventBase<bool>
{
    public IsKillSwitchEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}
