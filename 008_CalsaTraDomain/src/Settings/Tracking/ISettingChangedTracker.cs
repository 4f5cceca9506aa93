using System;

namespace CalsaTra.Domain.Settings.Tracking
{
    /// <summary>
    /// Reports the changes of one setting under the identifier the server knows it by.
    /// </summary>
    public interface ISettingChangedTracker
    {
        string SettingIdentifier { get; }
        event EventHandler<SettingChangedTrackingEventArgs> SettingChanged;
    }
}
