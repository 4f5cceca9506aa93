/*
 * Event storing the constructor's boolean as IsSmartAccessEnabled.
 */
namespace CalsaTra.Domain2.Settings.SmartAccess;

public class SmartAccessRemoteSettingChangedEvent
{
    public SmartAccessRemoteSettingChangedEvent(bool newValue)
    {
        IsSmartAccessEnabled = newValue;
    }
    public bool IsSmartAccessEnabled { get; }
}
