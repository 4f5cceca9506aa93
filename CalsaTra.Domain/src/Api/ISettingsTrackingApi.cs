/*
 * Sends setting changes of a device to the server, either as a batch or one at a time, each call
 * stamped with a time value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Settings.Tracking;

namespace CalsaTra.Domain.Api
{
    public interface ISettingsTrackingApi
    {
        /// <summary>
        /// All settings in the batch share the same device id and timestamp.
        /// </summary>
        Task SendAll(IEnumerable<SettingChangedTrackingInfo> settings, string deviceId, long unixUpdatedAtMs, CancellationToken cancellationToken = default);

        Task SendSingle(SettingChangedTrackingInfo setting, string deviceId, long unixUpdatedAtMs, CancellationToken cancellationToken = default);
    }
}
