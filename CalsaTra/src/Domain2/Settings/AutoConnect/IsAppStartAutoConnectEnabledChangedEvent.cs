/*
 * Optional boolean setting event built on the plain setting base, not the forceable one.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.AutoConnect;

public class IsAppStartAutoConnectEnabledChangedEvent : SettingChangedEventBase<bool>
{
    public IsAppStartAutoConnectEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}
