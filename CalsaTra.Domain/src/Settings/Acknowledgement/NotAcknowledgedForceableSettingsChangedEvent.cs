/*
 * Carries the events awaiting acknowledgement. The constructor copies them into a list, so later
 * changes to the source collection do not alter it.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalsaTra.Domain.Settings.Acknowledgement
{
    public class NotAcknowledgedForceableSettingsChangedEvent
    {
        public NotAcknowledgedForceableSettingsChangedEvent(IEnumerable<IForceableSettingChangedEvent> newValue)
        {
            NotAcknowledgedEvents = newValue.ToList();
        }

        public IEnumerable<IForceableSettingChangedEvent> NotAcknowledgedEvents { get; }
    }
}
