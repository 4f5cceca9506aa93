/*
 * Event carrying a new auto-start value as an Option, plus whether it was forced and fetched
 * online.
 */
using DalnoTro.Utils;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Settings.AutoStart
{
    public class AutoStartEnabledChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public AutoStartEnabledChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline) :
            base(newValue, isForced, isFetchedOnline)
        {
        }
    }
}
