/*
 * Change event for the threat protection setting, carrying the new value, whether it is forced and
 * whether it was fetched online.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.ThreatProtection
{
    public class ThreatProtectSettingChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public ThreatProtectSettingChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline)
            : base(newValue, isForced, isFetchedOnline)
        {
        }
    }
}
