/*
 * Coordinates finding, storing, offering and installing app updates. The adapter reports
 * downloaded updates, and these are persisted and kept in memory. Each one is either offered to a
 * connected app, with an optional forced-install deadline, or installed at once when no app is
 * listening. Init must run once before the other public operations. It loads org settings, keeps
 * the stored ready update only if it matches the running version and channel, and may try a
 * startup install unless an attempt was recorded recently. Shared state is guarded by _lockObj.
 * Installation keeps retrying with growing delays for as long as this process keeps running.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Domain.Repository;
using CalsaTra.Service.Domain.Update.Models;

namespace CalsaTra.Service.Domain.Update
{
    public class Updates : IUpdates,
        IInitAsync,
        IListen<UserCentralizedSettingsChangedEvent>,
        IListen<AppStartedEvent>,
        IListen<AppIsShuttingDownEvent>
    {
        /// <summary>
        /// Three members have setters (the looping-prevention window, the maximum attempt timeout
        /// and the listeners-gone delay); the rest are fixed by the constructor.
        /// </summary>
        public class Options
        {

            public Options(
                TimeSpan preventUpdateLoopingIfTriedAsRecentAs,
                TimeSpan updateOnServiceStartAttemptTimeout, 
                string updateDownloadPath, 
                TimeSpan willBeForcedIn, 
                TimeSpan updateAttemptTimeout, 
                TimeSpan maxUpdateAttemptTimeout, 
                TimeSpan updateOnListenersGoneDelay, 
                double updateAttemptTimeoutsGrowthRate,
                CertificateInfo installerFileCertificate,
                UpdateChannel updateChannel,
                TimeSpan checkForUpdatesPeriod,
                TimeSpan installerSleepBeforeAppProcessKill)
            {
                PreventUpdateLoopingIfTriedAsRecentAs = preventUpdateLoopingIfTriedAsRecentAs;
                UpdateOnServiceStartAttemptTimeout = updateOnServiceStartAttemptTimeout;
                UpdateDownloadPath = updateDownloadPath;
                WillBeForcedIn = willBeForcedIn;
                UpdateAttemptTimeout = updateAttemptTimeout;
                MaxUpdateAttemptTimeout = maxUpdateAttemptTimeout;
                UpdateOnListenersGoneDelay = updateOnListenersGoneDelay;
                UpdateAttemptTimeoutsGrowthRate = updateAttemptTimeoutsGrowthRate;
                InstallerFileCertificate = installerFileCertificate;
                UpdateChannel = updateChannel;
                CheckForUpdatesPeriod = checkForUpdatesPeriod;
                InstallerSleepBeforeAppProcessKill = installerSleepBeforeAppProcessKill;
            }

            // After how much time should app try to update regardless of previous failure to install update, to prevent
            // endless update loops.
            public TimeSpan PreventUpdateLoopingIfTriedAsRecentAs { get; set; }

            // How long before update process should be exited, when trying to install pending update, when app starts.
            // Long enough to let update process reach configured services state.
            public TimeSpan UpdateOnServiceStartAttemptTimeout { get; }

            // Folder to save downloaded update MSIs.
            public string UpdateDownloadPath { get; }

            // When installation is forced, it will happen in this time.
            public TimeSpan WillBeForcedIn { get; }

            // The chances are, that PC will no be sleeping at the same moment update.exe tries to shut down service.
            // In that case installation will fail and we will be stuck ni infinite update loop.
            // To prevent that, we will rerty installtion after this interval.
            public TimeSpan UpdateAttemptTimeout { get; }

            // The interval between attempts to update will grow exponentially to this value.
            public TimeSpan MaxUpdateAttemptTimeout { get; set; }

            // If no one listens to updates anymore, app delays updating or a while.
            public TimeSpan UpdateOnListenersGoneDelay { get; set; }

            // When software update restarts app service, it waits for it to reach particular service state. Sometimes
            // it never happens, so software update will restart installation process after this interval.
            public TimeSpan InstallerSleepBeforeAppProcessKill { get; }

            // Checking will wait first for this amount of seconds. If check failed, consequent delays will grow.
            public TimeSpan CheckForUpdatesPeriod { get; }

            // In case the service process has been killed before update was installed, to prevent pending update looping, consequent update tries will be delayed.
            public double UpdateAttemptTimeoutsGrowthRate { get; }

            // When trying to install update, Installer will match its signature certificate info with provided installer file path,
            // and only install if it passes.
            public CertificateInfo InstallerFileCertificate { get; }

            /// <summary>
            /// Passed to every adapter call. At Init, a stored ready update recorded under a
            /// different channel is dropped.
            /// </summary>
            public UpdateChannel UpdateChannel { get; }
        }

        private readonly IRepositoryWithDefaultKey _repository;
        private readonly IUpdateAdapter _updateAdapter;
        /// <summary>
        /// One-shot timer that runs OnForceUpdateTimer at the forced-install deadline. It is
        /// stopped whenever settings change or the downloaded update is discarded.
        /// </summary>
        private readonly ITimer _forceUpdateTimer;
        /// <summary>
        /// Scheduled when the app shuts down and stopped when an app starts again. If it fires, the
        /// update is installed without asking anyone.
        /// </summary>
        private readonly ITimer _delayUpdateOnListenersGoneTimer;
        private readonly ILog _log;
        private readonly Version _version;
        private readonly IDateTime _dateTime;
        private readonly Options _options;
        /// <summary>
        /// Guards the settings, the ready update, the listener flag and the deadline. The awaited
        /// parts of Init and BeginUpdateNow run without holding it.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Defaults until Init reads the stored org settings.
        /// </summary>
        private OrgUpdateSettings _settings = new OrgUpdateSettings();
        /// <summary>
        /// Mirrored to the repository. None means nothing has been downloaded for installation.
        /// </summary>
        private Option<UpdateInfo> _lastReadyUpdate;
        private bool _isInitExecuting;
        private bool _isInitDone;
        /// <summary>
        /// True from AppStartedEvent until AppIsShuttingDownEvent. It decides whether a ready
        /// update is offered to the app or installed straight away.
        /// </summary>
        private bool _haveListeners;
        /// <summary>
        /// Remembers whether periodic checking was started, so ApplyDownloadState only calls the
        /// adapter when the wanted state changes.
        /// </summary>
        private bool _isUpdateCheckRunning;
        /// <summary>
        /// Set for the whole run of BeginUpdateNow's retry loop; it makes a second BeginUpdateNow
        /// call return immediately.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Null when no forced install is scheduled. A null deadline makes the later time
        /// comparisons evaluate to false.
        /// </summary>
        private DateTime? _willBeForcedAt;
        /// <summary>
        /// The last centrally pushed values, used to ignore repeated settings events that change
        /// nothing.
        /// </summary>
        private bool _autoUpdatesEnabled;
        private bool _forceAutoUpdates;

        public Updates(
            IRepositoryWithDefaultKey repository,
            IUpdateAdapter updateAdapter,
            ITimer forceUpdateTimer, 
            ITimer delayUpdateOnListenersGoneTimer,
            ILog log, 
            Version version, 
            IDateTime dateTime, 
            Options options)
        {
            _repository = repository;
            _updateAdapter = updateAdapter;
            _forceUpdateTimer = forceUpdateTimer;
            _delayUpdateOnListenersGoneTimer = delayUpdateOnListenersGoneTimer;
            _log = log;
            _version = version;
            _dateTime = dateTime;
            _options = options;
            // Handlers are attached here, before Init. Periodic checks only start in
            // ApplyDownloadState at the end of Init, and one-shot checks only after Init.
            _updateAdapter.UpdateReady += OnUpdateReady;
            _updateAdapter.OneShotUpdateReady += OnOneShotUpdateReady;
            _updateAdapter.OneShotCheckFoundNothing += OnOneShotCheckFoundNothing;
            _updateAdapter.OneShotCheckFailed += OnOneShotCheckFailed;
        }

        /// <summary>
        /// ReadyTime is the delay until the forced install, or null when the install is not forced.
        /// </summary>
        public event EventHandler<(UpdateInfo Info, TimeSpan? ReadyTime)> UpdateReady;
        /// <summary>
        /// Subscribers are attached directly to the adapter's event, so this class never raises
        /// UpdateStarted itself.
        /// </summary>
        public event EventHandler UpdateStarted
        {
            add => _updateAdapter.UpdateStarted += value;
            remove => _updateAdapter.UpdateStarted -= value;
        }
        /// <summary>
        /// Raised for user-requested checks. ReadyTime is the time left until the existing forced
        /// deadline, clamped at zero, or null when no install is forced.
        /// </summary>
        public event EventHandler<(UpdateInfo Info, TimeSpan? ReadyTime)> UpdateReadyOnRequest;
        public event EventHandler NoUpdates;
        public event EventHandler UpdateFailed;

        public bool InitMustBeAwaitedBeforeAppStart => true;

        public async Task Init()
        {
            // The executing flag makes a concurrent second call throw, even though the work below
            // runs outside the lock.
            lock (_lockObj)
            {
                if (_isInitExecuting || _isInitDone)
                    throw new InvalidOperationException("Updates can only be initialized once");

                _isInitExecuting = true;
            }

            var settingsOption = await _repository.Get<OrgUpdateSettings>();
            _settings = settingsOption.IfNull(new OrgUpdateSettings());
            _autoUpdatesEnabled = _settings.IsUpdateEnabled;
            _forceAutoUpdates = _settings.IsForcedAfterMaxTimeout;
            
            // Modify receives the stored value and returns the new one plus whether it changed.
            // For example, an update stored while running version X is dropped once version Y
            // runs, and wasModified is true so the repository is cleared.
            await _repository.Modify((Option<UpdateInfo> oldValue) =>
            {
                _lastReadyUpdate = oldValue.HasValue
                                   && oldValue.Value.AppVersionWhenGotUpdate == _version 
                                   && oldValue.Value.Channel == _options.UpdateChannel
                    ? oldValue
                    : Option<UpdateInfo>.None;

                // Only presence is compared: a kept value is the same object as the stored one, so
                // there is nothing to write back.
                var wasModified = _lastReadyUpdate.HasValue != oldValue.HasValue;
                return (_lastReadyUpdate, wasModified);
            });

            var installLastTried = await _repository.Get<UpdateLoopingPreventionInfo>();
            _log.Info($"Install last tried at: ({((UpdateLoopingPreventionInfo)installLastTried)?.InstallLastTriedAt})");
            // With no pending update, any cached installer files are stale. A failure to delete
            // them is only logged, so Init still completes.
            if (!_lastReadyUpdate.HasValue)
            {
                try
                {
                    if (Directory.Exists(_options.UpdateDownloadPath))
                    {
                        _log.Info("Removing installer cache folder");
                        Directory.Delete(_options.UpdateDownloadPath, true);
                    }
                }
                catch (Exception e)
                {
                    _log.Warn("Deleting installation files failed", e);
                }
            }
            // Startup install only happens when no attempt is recorded or the last one is older
            // than the window. For example, with a one-hour window and an attempt 30 minutes ago,
            // it is skipped. This stops a crashing installer from being relaunched on every
            // service start.
            if (!installLastTried.HasValue || (installLastTried.Value.InstallLastTriedAt + _options.PreventUpdateLoopingIfTriedAsRecentAs) < _dateTime.Now)
            {
                // BeginUpdateNow is async void and sets _isUpdating before its first await, so the
                // next line already sees whether an install loop was entered.
                BeginUpdateNow("Init");
                if (_isUpdating)
                    await Task.Delay(_options.UpdateOnServiceStartAttemptTimeout);
            }

            lock (_lockObj)
            {
                // Periodic checking starts only after the startup install attempt, so a startup
                // install is not competing with a fresh download.
                ApplyDownloadState(_settings.IsUpdateEnabled);
                _isInitDone = true;
                _isInitExecuting = false;
            }
        }

        public void StartUpdate()
        {
            lock (_lockObj)
            {
                AssertIsInitialized();
                // User-initiated installs ignore a disabled setting, and they raise UpdateFailed
                // when nothing is downloaded. Only BeginUpdateNow's synchronous start runs under
                // this lock.
                BeginUpdateNow("Initiated by user", true);
            }
        }

        /// <summary>
        /// Outcomes are reported only through events: NoUpdates, UpdateFailed or
        /// UpdateReadyOnRequest, raised here or by the adapter's one-shot callbacks.
        /// </summary>
        public void CheckForUpdate()
        {
            lock (_lockObj)
            {
                if (!_isInitDone)
                {
                    _log.Warn("A user asked to check for updates before init finished");
                    UpdateFailed?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // No new check is started during an installation; the update being installed is
                // offered instead.
                if (_isUpdating)
                {
                    if (!_lastReadyUpdate.HasValue)
                    {
                        _log.Warn("A user asked to check for updates while installing nothing");
                        UpdateFailed?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    NotifyUserRequested("Installing already, user asked to check");
                    return;
                }
            }

            // Called outside the lock. The result arrives later through the OneShot handlers.
            _updateAdapter.CheckForDownloadOnce(_version, _options.UpdateChannel, _options.InstallerFileCertificate);
        }

        public Task Handle(AppIsShuttingDownEvent _)
        {
            // If no app reconnects within UpdateOnListenersGoneDelay, NotifyOrBeginUpdate sees no
            // listeners and installs straight away. For example, with a five-minute delay, the
            // install starts five minutes after the app shut down.
            return SyncTask.Run(() =>
            {
                lock (_lockObj)
                {
                    _haveListeners = false;
                    _delayUpdateOnListenersGoneTimer.ScheduleOnce(_options.UpdateOnListenersGoneDelay, () =>
                    {
                        lock (_lockObj)
                        {
                            // Rechecked under the lock, because an AppStartedEvent may have set
                            // the flag again before the timer fired.
                            if (!_haveListeners)
                                NotifyOrBeginUpdate($"No listeners for {_options.UpdateOnListenersGoneDelay}");
                        }
                    });
                }
            });
        }

        public Task Handle(AppStartedEvent _)
        {
            return SyncTask.Run(() =>
            {
                lock (_lockObj)
                {
                    // Cancels any pending listeners-gone install, then offers an already
                    // downloaded update to the newly connected app.
                    _haveListeners = true;
                    _delayUpdateOnListenersGoneTimer.Stop();
                    NotifyOrBeginUpdate("Listener connected");
                }
            });
        }

        public Task Handle(UserCentralizedSettingsChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                // Compared with the last pushed values rather than _settings, so duplicate events
                // return before ApplyOrgSettings, which throws if Init has not finished.
                if (_autoUpdatesEnabled == e.UserCentralizedSettings.AutoUpdates.Enabled 
                    && _forceAutoUpdates == e.UserCentralizedSettings.AutoUpdates.IsEnforced)
                    return;
                
                _autoUpdatesEnabled = e.UserCentralizedSettings.AutoUpdates.Enabled;
                _forceAutoUpdates = e.UserCentralizedSettings.AutoUpdates.IsEnforced;
                ApplyOrgSettings(new OrgUpdateSettings 
                {
                    IsUpdateEnabled = e.UserCentralizedSettings.AutoUpdates.Enabled,
                    IsForcedAfterMaxTimeout = e.UserCentralizedSettings.AutoUpdates.IsEnforced
                });
            });
        }

        /// <summary>
        /// Persists new org settings and toggles periodic checking. It clears any forced deadline,
        /// then either re-offers or installs the ready update, or throws it away when updates are
        /// disabled.
        /// </summary>
        private void ApplyOrgSettings(OrgUpdateSettings settings)
        {
            lock (_lockObj)
            {
                AssertIsInitialized();
                if (settings.Equals(_settings))
                    return;

                _settings = settings;
                _repository.Overwrite(settings.ToOption());
                ApplyDownloadState(_settings.IsUpdateEnabled);
                // Clears the old deadline; NotifyOrBeginUpdate sets a new one if the new settings
                // still force installs.
                _willBeForcedAt = null;
                _forceUpdateTimer.Stop();
                if (_settings.IsUpdateEnabled)
                    NotifyOrBeginUpdate("Got org settings");
                else
                    DiscardDownloadedUpdate();
            }
        }

        /// <summary>
        /// Callers hold _lockObj. Removes the update from memory and from the repository and
        /// cancels any forced deadline.
        /// </summary>
        private void DiscardDownloadedUpdate()
        {
            _lastReadyUpdate = Option<UpdateInfo>.None;
            _repository.Delete<UpdateInfo>();
            _willBeForcedAt = null;
            _forceUpdateTimer.Stop();
        }

        /// <summary>
        /// Idempotent: repeated calls with the same value do not touch the adapter.
        /// </summary>
        private void ApplyDownloadState(bool enabled)
        {
            if (enabled == _isUpdateCheckRunning)
                return;

            _isUpdateCheckRunning = enabled;
            if (_isUpdateCheckRunning)
                _updateAdapter.StartCheckingForDownload(_options.CheckForUpdatesPeriod, _version, _options.UpdateChannel, _options.InstallerFileCertificate);
            else 
                _updateAdapter.StopChecking();
        }

        /// <summary>
        /// Callers hold _lockObj. Nothing happens unless updates are enabled and an update is
        /// downloaded. With an app connected, the update is offered; without one, it is installed
        /// at once.
        /// </summary>
        private void NotifyOrBeginUpdate(string logMsg)
        {
            _log.Info($"Notifying or beginning update if valid state: HaveListeners: {_haveListeners}, Reason: '{logMsg}', UpdateEnabled: {_settings.IsUpdateEnabled}, UpdateDownloaded: {_lastReadyUpdate.HasValue}");

            if (!_settings.IsUpdateEnabled || !_lastReadyUpdate.HasValue)
                return;

            if (_haveListeners)
            {
                if (_settings.IsForcedAfterMaxTimeout)
                {
                    // Each call restarts the deadline from now. For example, with WillBeForcedIn
                    // at two hours, a call at 10:00 sets 12:00, and a later call at 11:00 moves it
                    // to 13:00.
                    _willBeForcedAt = _dateTime.Now.Add(_options.WillBeForcedIn);
                    _forceUpdateTimer.ScheduleOnce(_options.WillBeForcedIn, OnForceUpdateTimer);
                    UpdateReady?.Invoke(this, (_lastReadyUpdate.Value, _options.WillBeForcedIn));
                }
                else
                {
                    UpdateReady?.Invoke(this, (_lastReadyUpdate.Value, null));
                }
            }
            else
            {
                BeginUpdateNow(logMsg);
            }
        }

        /// <summary>
        /// Unlike NotifyOrBeginUpdate, this offers the update even when updates are disabled, with
        /// a null ReadyTime. It keeps an existing deadline instead of restarting it.
        /// </summary>
        private void NotifyUserRequested(string logMsg)
        {
            _log.Info($"Notifying about a user requested update: HaveListeners: {_haveListeners}, Reason: '{logMsg}', UpdateEnabled: {_settings.IsUpdateEnabled}, UpdateDownloaded: {_lastReadyUpdate.HasValue}");

            if (!_lastReadyUpdate.HasValue)
                return;

            if (!_settings.IsUpdateEnabled || !_settings.IsForcedAfterMaxTimeout)
            {
                UpdateReadyOnRequest?.Invoke(this, (_lastReadyUpdate.Value, null));
                return;
            }

            if (!_willBeForcedAt.HasValue)
            {
                _willBeForcedAt = _dateTime.Now.Add(_options.WillBeForcedIn);
                _forceUpdateTimer.ScheduleOnce(_options.WillBeForcedIn, OnForceUpdateTimer);
            }

            // Example: a deadline at 12:00 gives 30 minutes when called at 11:30. At 12:05 the
            // negative result is clamped to zero.
            UpdateReadyOnRequest?.Invoke(this, (_lastReadyUpdate.Value, Max(_willBeForcedAt.Value - _dateTime.Now, TimeSpan.Zero)));
        }

        private static TimeSpan Max(TimeSpan a, TimeSpan b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// Unlike OnUpdateReady, this stores the update even when updates are disabled, because the
        /// user asked for it.
        /// </summary>
        private void OnOneShotUpdateReady(object sender, UpdateInfo updateInfo)
        {
            lock (_lockObj)
            {
                if (!_lastReadyUpdate.Equals(updateInfo))
                {
                    // A new update clears the recorded install attempt, so the looping-prevention
                    // window in Init does not block installing it.
                    _repository.Delete<UpdateLoopingPreventionInfo>();
                    _repository.Overwrite(_lastReadyUpdate = updateInfo.ToOption());
                }
                NotifyUserRequested("Got user requested update");
            }
        }

        /// <summary>
        /// Touches no shared state, so no lock is taken.
        /// </summary>
        private void OnOneShotCheckFoundNothing(object sender, EventArgs e)
        {
            _log.Info("Notifying app that a user requested check found no update");
            NoUpdates?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A failed user check still offers an already downloaded update. UpdateFailed is raised
        /// outside the lock only when there is nothing to offer.
        /// </summary>
        private void OnOneShotCheckFailed(object sender, EventArgs e)
        {
            lock (_lockObj)
            {
                if (_lastReadyUpdate.HasValue)
                {
                    NotifyUserRequested("User requested check failed, offering what is downloaded");
                    return;
                }
            }
            _log.Info("Notifying app that a user requested check failed");
            UpdateFailed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Async void: callers cannot await it. The part before the first await runs on the
        /// caller's thread, often under _lockObj. Each loop pass launches the installer and then
        /// waits. The installer is expected to stop this process, so getting past the delay means
        /// the attempt did not take effect.
        /// </summary>
        private async void BeginUpdateNow(string logMsg, bool isUserInitiated = false)
        {
            _log.Info($"Entering update. Reason: '{logMsg}', AlreadyUpdating: {_isUpdating}, UserInitiated: {isUserInitiated}");

            // The reentry check is not taken under the lock itself; it relies on the callers that
            // hold it.
            if (_isUpdating)
                return;

            // The user override covers only the first attempt, because later passes reload the
            // flag from the settings.
            var localIsUpdateEnabled = _settings.IsUpdateEnabled || isUserInitiated;
            var localIsUpdateDownloaded = _lastReadyUpdate.HasValue;
            // No install is started while Windows is shutting down.
            var isSystemStopping = NativeMethods.IsSystemStopping();

            if (isUserInitiated && !localIsUpdateDownloaded)
            {
                _log.Info("Notifying app that a user requested install has nothing to install");
                UpdateFailed?.Invoke(this, EventArgs.Empty);
                return;
            }

            try
            {
                _isUpdating = true;
                var updateAttempt = 0;
                while (localIsUpdateEnabled && localIsUpdateDownloaded && !isSystemStopping)
                {
                    // ExecuteUpdate returns false when launching throws. A user-initiated failure
                    // discards the download and raises UpdateFailed. An automatic failure falls
                    // through to the delay and retries.
                    if (await ExecuteUpdate(logMsg) != true && isUserInitiated)
                    {
                        lock (_lockObj)
                            DiscardDownloadedUpdate();

                        _log.Info("Notifying app that a user requested install could not start");
                        UpdateFailed?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    // The delay is UpdateAttemptTimeout times GrowthRate to the power of the
                    // attempt number, capped at MaxUpdateAttemptTimeout. For example, 5 minutes
                    // with a rate of 2 and a cap of 30 minutes gives 5, 10, 20, 30, 30 minutes.
                    await Task.Delay(
                        TimeSpan.FromTicks((long)Math.Min(
                            _options.UpdateAttemptTimeout.Ticks * Math.Pow(_options.UpdateAttemptTimeoutsGrowthRate, updateAttempt),
                            _options.MaxUpdateAttemptTimeout.Ticks)));
                    _log.Error("The service wasn't stopped by the installation");

                    lock (_lockObj)
                    {
                        // With an app connected, the loop ends and the app decides. Once the
                        // deadline has passed, the update is offered again with a fresh deadline;
                        // a null deadline compares false.
                        if (_haveListeners)
                        {
                            if (_dateTime.Now >= _willBeForcedAt)
                                NotifyOrBeginUpdate("Force update failed");
                            return;
                        }

                        // Let the user cancel the process.
                        localIsUpdateEnabled = _settings.IsUpdateEnabled;
                        localIsUpdateDownloaded = _lastReadyUpdate.HasValue;
                        isSystemStopping = NativeMethods.IsSystemStopping();
                    }
                    updateAttempt ++;
                }
            }
            finally
            {
                _log.Info($"Exiting update. Reason: '{logMsg}', HaveListeners: {_haveListeners}, UpdateEnabled: {localIsUpdateEnabled}, UpdateDownloaded: {localIsUpdateDownloaded}, PcShuttingDown: {isSystemStopping}");
                // Cleared on every exit, including the early return after a user-initiated
                // failure.
                _isUpdating = false;
            }
        }

        /// <summary>
        /// GetSystemMetrics with SM_SHUTTINGDOWN returns nonzero while the current session is
        /// shutting down. On other platforms this always reports false without calling user32.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            private static extern int GetSystemMetrics(int nIndex);

            private const int SM_SHUTTINGDOWN = 0x2000;

            public static bool IsSystemStopping()
            {
                return OperatingSystem.IsWindows() && GetSystemMetrics(SM_SHUTTINGDOWN) != 0;
            }
        }

        /// <summary>
        /// Returns true as soon as the adapter has been told to begin. That does not mean the
        /// installation succeeded.
        /// </summary>
        private async Task<bool> ExecuteUpdate(string logMsg)
        {
            try
            {
                // The attempt time is written before launching, so Init's looping prevention sees
                // it even if the installer kills this process.
                await _repository.Overwrite(new UpdateLoopingPreventionInfo()
                {
                    InstallLastTriedAt = _dateTime.Now
                }.ToOption());

                bool appRunning;
                lock (_lockObj)
                    appRunning = _haveListeners;
                _log.Info($"Starting update process. Reason: '{logMsg}', HaveListeners: {appRunning}");
                // With an app running, the installer is given the sleep before it kills the app
                // process and is asked to relaunch the app. Without an app, it gets null and
                // false.
                _updateAdapter.BeginUpdate(appRunning ? _options.InstallerSleepBeforeAppProcessKill : (TimeSpan?)null, appRunning, _options.UpdateChannel, _options.InstallerFileCertificate);
                return true;
            }
            catch (Exception e)
            {
                // DomainException-derived errors, such as UpdateInstallationException, are not
                // logged here.
                if (!(e is DomainException))
                    _log.Error("Update failed", e);

                return false;
            }
        }

        /// <summary>
        /// Updates treats UpdateReady as the result of periodic checking and the OneShot events as
        /// the results of CheckForDownloadOnce.
        /// </summary>
        public interface IUpdateAdapter
        {
            event EventHandler<UpdateInfo> UpdateReady;
            event EventHandler UpdateStarted;
            event EventHandler<UpdateInfo> OneShotUpdateReady;
            event EventHandler OneShotCheckFoundNothing;
            event EventHandler OneShotCheckFailed;

            void StartCheckingForDownload(TimeSpan checkForUpdatesPeriod, Version currentAppVersion,
                UpdateChannel updateChannel, CertificateInfo certificate);

            void CheckForDownloadOnce(Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo certificate);
            void StopChecking();
            void BeginUpdate(TimeSpan? installerSleepBeforeAppProcessKill, bool relaunchAppAfterUpdate, UpdateChannel updateChannel, CertificateInfo installerFileCertificate);
        }

        private void OnForceUpdateTimer()
        {
            lock (_lockObj)
                if (_willBeForcedAt <= _dateTime.Now)
                    BeginUpdateNow("Forced timer expired");
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name for the exception message.
        /// </summary>
        private void AssertIsInitialized(
            [System.Runtime.CompilerServices.CallerMemberName]string methodName = null)
        {
            if (!_isInitDone)
                throw new InvalidOperationException($"Init must be called before {methodName}");
        }

        private void OnUpdateReady(object sender, UpdateInfo updateInfo)
        {
            lock (_lockObj)
            {
                // Ignores reports while updates are disabled, and repeats of the update already
                // stored.
                if (!_settings.IsUpdateEnabled || _lastReadyUpdate.Equals(updateInfo))
                    return;
                
                _repository.Delete<UpdateLoopingPreventionInfo>();
                _repository.Overwrite(_lastReadyUpdate = updateInfo.ToOption());
                NotifyOrBeginUpdate("Got update");
            }
        }
    }
}
