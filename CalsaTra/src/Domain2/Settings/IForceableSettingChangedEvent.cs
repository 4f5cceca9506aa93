/*
 * Setting-change event that also reports whether the new value is forced.
 */
namespace CalsaTra.Domain2.Settings
{
    public interface IForceableSettingChangedEvent: ISettingChangedEvent
    {
        bool IsForced { get; }
    }
}
