using System;

namespace CalsaTra.Domain.Settings.Tracking
{
    /// <summary>
    /// Reports the changes of one setting under the identifier the server knows it by.
    /// </summary>
    public interface ISettingChangedTracker
    {
        event EventHandler<SettingChangedTrackingEventArgs> SettingChanged;
    }
}
