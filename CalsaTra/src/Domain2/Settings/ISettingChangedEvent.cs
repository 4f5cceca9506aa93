/*
 * Setting-change event that exposes its new value untyped, as an object.
 */
namespace CalsaTra.Domain2.Settings
{
    public interface ISettingChangedEvent
    {
        object NonGenericNewValue { get; }
    }
}
