/*
 * Forceable setting event carrying an optional boolean new value.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.LanAccess;

public class LanAccessSettingChangedEvent : ForceableSettingChangedEvent<bool>
{
    public LanAccessSettingChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}
