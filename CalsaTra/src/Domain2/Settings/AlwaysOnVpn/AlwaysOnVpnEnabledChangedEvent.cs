/*
 * Forceable setting change event for an optional boolean, passed straight to the base.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.AlwaysOnVpn;

public class AlwaysOnVpnEnabledChangedEvent : ForceableSettingChangedEvent<bool>
{
    public AlwaysOnVpnEnabledChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced)
    {
    }
}
