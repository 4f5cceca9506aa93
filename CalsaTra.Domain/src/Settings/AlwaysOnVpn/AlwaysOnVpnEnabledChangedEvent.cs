/*
 * Event carrying a new always-on VPN value as an Option, together with the forced and
 * fetched-online flags.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Settings.AlwaysOnVpn
{
    public class AlwaysOnVpnEnabledChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public AlwaysOnVpnEnabledChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline) : base(newValue, isForced, isFetchedOnline)
        {
        }
    }
}
