namespace CalsaTra.Domain.Settings
{
    public interface IForceableSettingChangedEvent : ISettingChangedEvent
    {
        bool IsForced { get; }
    }
}
