/*
 * Change event for the VPN notifications flag, with its optional value and forced flag.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.VpnNotifications
{
    public class AreVpnNotificationsEnabledChangedEvent : SettingChangedEventBase<bool>
    {
        public AreVpnNotificationsEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced)
        {
        }
    }
}
