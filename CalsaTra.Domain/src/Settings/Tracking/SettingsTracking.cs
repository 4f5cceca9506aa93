/*
 * Collects setting-change reports from every injected tracker and forwards them to the settings
 * tracking API. Nothing is sent until every tracker has reported at least once. After that, the
 * next change made while a user is logged in or logging in sends all sendable reports in one
 * SendAll call. Once that bulk send succeeds, each further change is sent on its own through
 * SendSingle. Cancellation sources let a newer send cancel an older one. Logout cancels sends in
 * flight and returns to the bulk phase, but keeps the latest reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.AppContext;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;
using DateTimeExtensions = DalnoTro.Utils.DateTimeExtensions;

namespace CalsaTra.Domain.Settings.Tracking
{
    public class SettingsTracking : IListen<UserLoggedOutEvent>
    {
        private readonly ISettingsTrackingApi _api;
        private readonly IAppContext _appContext;
        private readonly IDateTime _dateTime;
        private readonly IDeviceId _deviceId;
        /// <summary>
        /// One entry per tracker; a null value means that tracker has not reported yet, which holds
        /// back the bulk send.
        /// </summary>
        private readonly Dictionary<ISettingChangedTracker, PotentiallySendableSettingChangedTrackingInfo>
            _latestEventsByTracker = new Dictionary<ISettingChangedTracker, PotentiallySendableSettingChangedTrackingInfo>();

        /// <summary>
        /// One source per tracker, so a newer single send cancels only the earlier send for the
        /// same setting.
        /// </summary>
        private readonly Dictionary<ISettingChangedTracker, CancellationTokenSource> _ctsesForSendingSingle =
            new Dictionary<ISettingChangedTracker, CancellationTokenSource>();

        /// <summary>
        /// True only after a bulk send succeeded while the user stayed logged in; it selects single
        /// sends instead of bulk.
        /// </summary>
        private bool _sendAllCompleted;
        private CancellationTokenSource _ctsForSendingAll;

        public SettingsTracking(
            ISettingsTrackingApi api,
            IEnumerable<ISettingChangedTracker> trackers,
            IAppContext appContext,
            IDateTime dateTime,
            IDeviceId deviceId)
        {
            _api = api;
            _appContext = appContext;
            _dateTime = dateTime;
            _deviceId = deviceId;

            // Both dictionaries get a null entry for every tracker before any event arrives;
            // Dictionary.Add throws if the same tracker instance is passed twice.
            trackers.Apply(x =>
            {
                x.SettingChanged += OnSettingChanged;
                _latestEventsByTracker.Add(x, null);
                _ctsesForSendingSingle.Add(x, null);
            });
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Resetting the flag makes the first change after the next login send everything
                // again; the stored reports are kept, so that send need not wait for every
                // tracker.
                _sendAllCompleted = false;
                _ctsForSendingAll?.Cancel();

                // Iterates a snapshot of the keys because the loop assigns through the indexer.
                foreach (var key in _ctsesForSendingSingle.Keys.ToArray())
                {
                    _ctsesForSendingSingle[key]?.Cancel();
                    _ctsesForSendingSingle[key] = null;
                }
            });
        }

        private async void OnSettingChanged(object sender, SettingChangedTrackingEventArgs e)
        {
            var eventInfo = (PotentiallySendableSettingChangedTrackingInfo)e.EventInfo;
            var tracker = (ISettingChangedTracker)sender;

            // The report is stored before the login check, so changes made while logged out still
            // count toward the next bulk send; a null report makes the tracker count as not
            // reported again.
            _latestEventsByTracker[tracker] = eventInfo;

            if (!_appContext.IsUserLoggedOrLoggingIn || eventInfo == null)
            {
                return;
            }

            if (_sendAllCompleted)
            {
                await SendSingle(eventInfo, tracker);
            }
            else
            {
                // Stays false while any tracker has not reported, while the send fails, or if the
                // user logged out meanwhile, so a later change retries the bulk send.
                _sendAllCompleted = await SendAllIfReady();
            }
        }

        private async Task<bool> SendAllIfReady()
        {
            var completed = TryGetTrackingInfosIfAllGathered(out var infos);

            if (completed)
            {
                completed = await TrySendAll(infos);
            }

            // Login is checked after the await so a logout during the send cannot leave the flag
            // set after Handle cleared it.
            return completed && _appContext.IsUserLoggedOrLoggingIn;
        }

        private bool TryGetTrackingInfosIfAllGathered(out IEnumerable<SettingChangedTrackingInfo> infos)
        {
            infos = null;

            if (_latestEventsByTracker.Any(i => i.Value == null))
            {
                return false;
            }

            // Lazy query, materialized by ToArray in TrySendAll; with three trackers where one
            // report is not sendable, two infos are sent, and if none are sendable an empty array
            // is sent.
            infos = _latestEventsByTracker
                .Where(i => i.Value.IsSendable)
                .Select(i => i.Value.Info);

            return true;
        }

        private async Task<bool> TrySendAll(IEnumerable<SettingChangedTrackingInfo> infos)
        {
            // Any earlier bulk send still running is cancelled before its source is replaced.
            _ctsForSendingAll?.Cancel();
            _ctsForSendingAll = new CancellationTokenSource();

            // The timestamp is the current IDateTime time in Unix milliseconds.
            return await TryCallApi(api =>
                api.SendAll(infos.ToArray(), _deviceId.Get(), _dateTime.Now.ToUnixTimeMilliseconds(), _ctsForSendingAll.Token));
        }

        private async Task SendSingle(
            PotentiallySendableSettingChangedTrackingInfo trackingInfo,
            ISettingChangedTracker settingTracker)
        {
            // The earlier send for this tracker is cancelled even when the new report is
            // unsendable, so an outdated value is not delivered after it.
            _ctsesForSendingSingle[settingTracker]?.Cancel();

            if (!trackingInfo.IsSendable)
            {
                return;
            }

            // The source is stored before the call so a later change or a logout can cancel this
            // send.
            var cts = _ctsesForSendingSingle[settingTracker] = new CancellationTokenSource();

            await TryCallApi(api =>
                api.SendSingle(trackingInfo.Info, _deviceId.Get(), _dateTime.Now.ToUnixTimeMilliseconds(), cts.Token));
        }

        /// <summary>
        /// Returns true when the call completes; DomainException and OperationCanceledException
        /// give false, and other exceptions propagate to the caller.
        /// </summary>
        private async Task<bool> TryCallApi(Func<ISettingsTrackingApi, Task> call)
        {
            try
            {
                await call(_api);

                return true;
            }
            catch (DomainException)
            {
            }
            catch (OperationCanceledException)
            {
            }

            return false;
        }
    }
}
