/*
 * Contract for recording acknowledgement of a batch of forceable setting change events.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.Acknowledgement
{
    public interface ISettingsAcknowledgement
    {
        Task Acknowledge(IEnumerable<IForceableSettingChangedEvent> acknowledged);
    }
}
