/*
 * Domain-side contract for forceable setting changes: a snapshot event listing the changes not yet
 * acknowledged, and a port through which the application reports which of them it has
 * acknowledged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.Acknowledgement
{
    public class NotAcknowledgedForceableSettingsChangedEvent
    {
        public IEnumerable<IForceableSettingChangedEvent> NotAcknowledgedEvents { get; }

        public NotAcknowledgedForceableSettingsChangedEvent(IEnumerable<IForceableSettingChangedEvent> newValue)
        {
            // ToList fixes the contents once, so later reads see the same items.
            NotAcknowledgedEvents = newValue.ToList();
        }
    }

    public interface IForceableSettingChangedEvent : ISettingChangedEvent
    {
        bool IsForced { get; }
        bool IsFetchedOnline { get; }
    }

    public interface ISettingsAcknowledgement
    {
        Task Acknowledge(IEnumerable<IForceableSettingChangedEvent> acknowledged);
    }
}
