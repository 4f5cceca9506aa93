/*
 * Adds to the general setting change event whether a forced value came from settings fetched
 * online, for settings that central configuration can force.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings
{
    public abstract class ForceableSettingChangedEvent<T> : SettingChangedEventBase<T>, IForceableSettingChangedEvent
    {
        protected ForceableSettingChangedEvent(Option<T> newValue, bool isForced, bool isFetchedOnline) : base(newValue,
            isForced)
        {
            IsFetchedOnline = isFetchedOnline;
        }

        public bool IsFetchedOnline { get; }
    }
}
