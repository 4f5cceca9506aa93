/*
 * Change event for the LAN access setting, carrying the new value, whether it is forced and
 * whether it was fetched online.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.LanAccess
{
    public class LanAccessSettingChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public LanAccessSettingChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline)
            : base(newValue, isForced, isFetchedOnline)
        {
        }
    }
}
