using DalnoTro.Utils;
using CalsaTra.Domain2.Settings.Acknowledgement;

namespace CalsaTra.Domain2.Settings
{
    /// <summary>
    /// Change event for a setting that an administrator can enforce. IsFetchedOnline stays false:
    /// the service's setting messages do not say where a value came from.
    /// </summary>
    public abstract class ForceableSettingChangedEvent<T> : SettingChangedEventBase<T>, IForceableSettingChangedEvent
    {
        protected ForceableSettingChangedEvent(Option<T> newValue, bool isForced) : base(newValue, isForced)
        {
        }

        public bool IsFetchedOnline { get; }
    }
}
