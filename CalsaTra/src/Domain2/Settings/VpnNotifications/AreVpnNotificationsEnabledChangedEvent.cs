/*
 * Optional boolean setting event on the plain base, forwarding the value and the forced flag.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.VpnNotifications;

public class AreVpnNotificationsEnabledChangedEvent : SettingChangedEventBase<bool>
{
    public AreVpnNotificationsEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}
