/*
 * Forceable setting event for an optional boolean, forwarding both arguments to the base.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Settings.ThreatBlock;

public class ThreatBlockSettingChangedEvent : ForceableSettingChangedEvent<bool>
{
    public ThreatBlockSettingChangedEvent(Option<bool> newValue, bool isForced) : base(newValue, isForced)
    {
        
    }
}
