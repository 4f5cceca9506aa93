/*
 * Change event for the threat-block flag, which carries its value, whether it was forced and
 * whether it was fetched online.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.ThreatBlock
{
    public class ThreatBlockSettingChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public ThreatBlockSettingChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline) : base(
            newValue,
            isForced, isFetchedOnline)
        {
        }
    }
}
