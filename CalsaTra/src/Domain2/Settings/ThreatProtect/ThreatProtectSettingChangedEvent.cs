/*
 * Forceable setting event carrying an optional boolean, with no extra members.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.ThreatProtect;

public class ThreatProtectSettingChangedEvent : ForceableSettingChangedEvent<bool>
{
    public ThreatProtectSettingChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced) { }
}
