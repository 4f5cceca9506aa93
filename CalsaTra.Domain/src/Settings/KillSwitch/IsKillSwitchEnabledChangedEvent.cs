/*
 * Change event for the kill-switch flag, which carries its value, whether it was forced and
 * whether it was fetched online.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.KillSwitch
{
    public class IsKillSwitchEnabledChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public IsKillSwitchEnabledChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline)
            : base(
                newValue, isForced, isFetchedOnline)
        {
        }
    }
}
