/*
 * View model for the critical app-version window, which lets the user ask for an update check and
 * shows a busy state until the check ends. UpdateNow sets IsBusy and triggers the check. The
 * outcome comes back as one of four bus events, and each of them clears IsBusy through
 * OnUpdateCheckFinished. The class also exposes the always-on VPN temporary-off widget model for
 * the same window.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.AlwaysOnVpn;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain2.Service;
using CalsaTra.Domain2.Updates;
using CalsaTra.General.Screens;

namespace CalsaTra.AppVersioning
{
    public class AppVersionCriticalViewModel
        : B2BScreen,
         IOnlyOneActiveWindow,
         IListen<UpdateAvailableEventBase>,
         IListen<NoUpdatesEvent>,
         IListen<UpdateFailedEvent>,
         IListen<ServiceFailureEvent>
    {
        public AppVersionCriticalViewModel(
            IEvents events,
            IAlwaysOnVpnTemporaryOffStateWidgetViewModel alwaysOnVpnTemporaryOffState,
            IUpdates updates,
            ILog log,
            IAnalytics analytics) : base(events, log, analytics)
        {
            _updates = updates;

            AovTemporaryOffState = alwaysOnVpnTemporaryOffState;
        }

        public IAlwaysOnVpnTemporaryOffStateWidgetViewModel AovTemporaryOffState { get; }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        public async Task UpdateNow()
        {
            // Repeat clicks are ignored while a check is in flight.
            if (IsBusy)
                return;

            Log.Info("User: Update now from critical app version screen");

            IsBusy = true;
            try
            {
                // A successful call leaves IsBusy true; only a later result event clears it.
                await _updates.CheckForUpdate();
            }
            catch (Exception e)
            {
                Log.Warn("Asking for an update check failed", e);
                // The call itself failed, so busy is cleared here instead of waiting for a result
                // event.
                IsBusy = false;
            }
        }

        public Task Handle(UpdateAvailableEventBase e) => SyncTask.Run(() => OnUpdateCheckFinished("Update offered"));

        public Task Handle(NoUpdatesEvent e) => SyncTask.Run(() => OnUpdateCheckFinished("No updates"));

        public Task Handle(UpdateFailedEvent e) => SyncTask.Run(() => OnUpdateCheckFinished("Update failed"));

        public Task Handle(ServiceFailureEvent e) => SyncTask.Run(() => OnUpdateCheckFinished("Service failure"));

        private void OnUpdateCheckFinished(string reason)
        {
            // Result events that arrive while no check from this screen is pending are ignored and
            // not logged.
            if (!IsBusy)
                return;

            Log.Info($"Update check finished on critical app version screen: {reason}");
            IsBusy = false;
        }

        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.AppVersionCritical;

        /// <summary>
        /// Closes only when the window is active; otherwise it completes at once.
        /// </summary>
        public Task ForceClose() => !IsActive ? Task.CompletedTask : TryCloseAsync();

        public Task<System.Dynamic.ExpandoObject?> GetInitialWindowSettings() => Task.FromResult<System.Dynamic.ExpandoObject?>(null);

        private readonly IUpdates _updates;

        private bool _isBusy;
    }
}
