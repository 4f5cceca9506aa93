/*
 * Optional boolean setting event on the plain base, passing the forced flag through.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.AutoConnect;

public class IsWiFiAutoConnectEnabledChangedEvent : SettingChangedEventBase<bool>
{
    public IsWiFiAutoConnectEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}
