namespace CalsaTra.Domain.Settings
{
    /// <summary>
    /// A setting change that also tells whether the value is enforced.
    /// </summary>
    public interface IForceableSettingChangedEvent : ISettingChangedEvent
    {
        bool IsForced { get; }
    }
}
