using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Settings.Tracking;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Sends device setting changes to the backend, all at once or one at a time.
    /// </summary>
    public interface ISettingsTrackingApi
    {
        Task SendAll(IEnumerable<SettingChangedTrackingInfo> settings, string deviceId, long unixTimeMs, CancellationToken cancellationToken = default);
        Task SendSingle(SettingChangedTrackingInfo setting, string deviceId, long unixTimeMs, CancellationToken cancellationToken = default);
    }
}
