/*
 * Drives the update lifecycle: an adapter checks for and downloads updates while org settings
 * enable it, and each ready update is persisted, then either announced to connected listeners,
 * optionally with a forced-install deadline, or installed at once when nobody is listening. Init
 * must finish before the other public methods run; it restores settings and any ready update still
 * valid for this version and channel, may try an install at startup, then starts checking. Shared
 * state is guarded by _lockObj, and the BeginUpdateNow loop retries with growing delays while the
 * process keeps running.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Repository;
using CalsaTra.Service.Timer;
using CalsaTra.Service.Update.Models;


namespace CalsaTra.Service.Update;

public class Updates : IUpdates, IInitAsync
{
    /// <summary>
    /// Checks for downloads periodically, raises UpdateReady with each update it finds, and
    /// launches installation in BeginUpdate.
    /// </summary>
    public interface IUpdateAdapter
    {
        event EventHandler<UpdateInfo> UpdateReady;
        event EventHandler UpdateStarted;


        void StartCheckingForDownload(TimeSpan checkForUpdatesPeriod, Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo certificate);
        void StopChecking();
        void BeginUpdate(TimeSpan? installerSleepBeforeAppProcessKill, bool relaunchAppAfterUpdate, UpdateChannel updateChannel, CertificateInfo installerFileCertificate);
    }
        

    /// <summary>
    /// Timing and install parameters; attempt delays start at UpdateAttemptTimeout, grow by
    /// UpdateAttemptTimeoutsGrowthRate and are capped at MaxUpdateAttemptTimeout, as computed in
    /// BeginUpdateNow.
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


        /// <summary>
        /// An attempt recorded less than this long ago stops Init from installing at startup.
        /// </summary>
        public TimeSpan PreventUpdateLoopingIfTriedAsRecentAs  { get; set; }
        /// <summary>
        /// How long Init waits after it has started an install before it completes.
        /// </summary>
        public TimeSpan UpdateOnServiceStartAttemptTimeout { get; }
        public string UpdateDownloadPath { get; }
        public TimeSpan WillBeForcedIn { get; }
        public TimeSpan UpdateAttemptTimeout { get; }
        public TimeSpan MaxUpdateAttemptTimeout { get; set; }
        /// <summary>
        /// Delay after the last listener leaves before a ready update is installed silently.
        /// </summary>
        public TimeSpan UpdateOnListenersGoneDelay { get; set; }
        public double UpdateAttemptTimeoutsGrowthRate { get; }
        public CertificateInfo InstallerFileCertificate { get; }
        public UpdateChannel UpdateChannel { get; }
        public TimeSpan CheckForUpdatesPeriod { get; }
        public TimeSpan InstallerSleepBeforeAppProcessKill { get; }
    }

    private static class NativeMethods
    {
        #region GetSystemMetrics

        /// <summary>
        /// GetSystemMetrics index that reports a nonzero value while the system is shutting down.
        /// </summary>
        private const int SM_SHUTTINGDOWN = 0x2000;

        [DllImport("user32.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern int GetSystemMetrics(int nIndex);

        #endregion
        
        public static bool IsSystemStopping()
        {
            return GetSystemMetrics(SM_SHUTTINGDOWN) != 0;
        }
    }


    private readonly IRepositoryWithDefaultKey _repository;
    private readonly IUpdateAdapter _updateAdapter;
    private readonly ITimer _forceUpdateTimer;
    private readonly ITimer _delayUpdateOnListenersGoneTimer;
    private readonly ILog _log;
    private readonly Version _version;
    private readonly IDateTime _dateTime;
    private readonly Options _options;

    /// <summary>
    /// Ready update held in memory and mirrored in the repository; None means nothing is downloaded
    /// or the update was discarded.
    /// </summary>
    private Option<UpdateInfo> _lastReadyUpdate;
    /// <summary>
    /// Together with _isInitDone, lets Init run only once, including while a first call is still
    /// awaiting.
    /// </summary>
    private bool _isInitExecuting;
    private bool _isInitDone;
    private bool _haveListeners;
    /// <summary>
    /// Mirrors whether the adapter is checking, so ApplyDownloadState starts or stops it only on a
    /// change.
    /// </summary>
    private bool _isUpdateCheckRunning;
    /// <summary>
    /// Set while the BeginUpdateNow loop runs, so overlapping triggers return early.
    /// </summary>
    private bool _isUpdating;
    /// <summary>
    /// Deadline for a forced install while listeners are connected; null when none is pending, and
    /// lifted comparisons with null are false.
    /// </summary>
    private DateTime? _willBeForcedAt;

    private readonly object _lockObj = new();
    private OrgUpdateSettings _settings = new();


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

        // OnUpdateReady ignores updates while IsUpdateEnabled is false, which includes the default
        // settings set before Init loads the stored ones.
        _updateAdapter.UpdateReady += OnUpdateReady;
    }


    public event EventHandler<(UpdateInfo update, TimeSpan? willBeForcedIn)> UpdateReady;
    /// <summary>
    /// Subscriptions pass straight to the adapter, so this fires whenever the adapter starts an
    /// install.
    /// </summary>
    public event EventHandler UpdateStarted
    {
        add => _updateAdapter.UpdateStarted += value;
        remove => _updateAdapter.UpdateStarted -= value;
    }


    public bool InitMustBeAwaitedBeforeAppStart => true;
    public async Task Init()
    {
        lock (_lockObj)
        {
            if (_isInitExecuting || _isInitDone)
            {
                throw new InvalidOperationException($"{nameof(Updates)} can only be initialized once");
            }

            _isInitExecuting = true;
        }

        // Missing stored settings become a new object, which leaves updates disabled.
        _settings = (await _repository.Get<OrgUpdateSettings>()).IfNull(new());
        // Keeps the stored ready update only if it was obtained by this app version on the
        // configured channel. The lambda assigns _lastReadyUpdate before computing changed, so
        // changed is true exactly when a stored update is discarded, e.g. one saved under version
        // 1.0 while the app now runs as 1.1.
        await _repository.Modify((Option<UpdateInfo> oldValue) => (
            _lastReadyUpdate = (oldValue.HasValue && oldValue.Value.AppVersionWhenGotUpdate == _version && oldValue.Value.Channel == _options.UpdateChannel)
                ? oldValue
                : Option<UpdateInfo>.None,
            changed: _lastReadyUpdate.HasValue != oldValue.HasValue));


        var updateLoopingPreventionInfoSnapshot = await _repository.Get<UpdateLoopingPreventionInfo>();
        _log.Info($"Install last tried at: ({((UpdateLoopingPreventionInfo)updateLoopingPreventionInfoSnapshot)?.InstallLastTriedAt})");

        // Without a valid ready update, leftover installer files are obsolete; a failed delete
        // only logs a warning and Init continues.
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


        // Skips the startup install when the last attempt is inside the window, e.g. with a 1 hour
        // window and a try 20 minutes ago, so a service that restarts after a failed install does
        // not retry on every start.
        if (!updateLoopingPreventionInfoSnapshot.HasValue  ||
            updateLoopingPreventionInfoSnapshot.Value.InstallLastTriedAt + _options.PreventUpdateLoopingIfTriedAsRecentAs < _dateTime.Now)
        {
            // BeginUpdateNow returns at its first await; _isUpdating is still true then only if an
            // install attempt began, and only in that case does Init wait.
            BeginUpdateNow(nameof(Init));

            if (_isUpdating)
            {
                await Task.Delay(_options.UpdateOnServiceStartAttemptTimeout);
            }
        }


        lock (_lockObj)
        {
            // The periodic download check starts only after the startup install attempt, and only
            // if updates are enabled.
            ApplyDownloadState(_settings.IsUpdateEnabled);

            _isInitDone = true;
            _isInitExecuting = false;
        }
    }


    public void ApplyOrgSettings(OrgUpdateSettings settings)
    {
        lock (_lockObj)
        {
            AssertIsInitialized();

            // Settings equal in both flags cause no persistence and no side effects.
            if (settings.Equals(_settings))
            {
                return;
            }


            _settings = settings;

            _repository.Overwrite(settings.ToOption());
           
            ApplyDownloadState(_settings.IsUpdateEnabled);

            // Any pending forced deadline is cancelled; NotifyOrBeginUpdate sets a fresh one if
            // the new settings still force installs.
            _willBeForcedAt = null;
            _forceUpdateTimer.Stop();

            if (_settings.IsUpdateEnabled)
            {
                NotifyOrBeginUpdate("Got org settings");
            }
            else
            {
                // Disabling discards the ready update in memory and in storage, so after
                // re-enabling, nothing is ready until the adapter reports an update again.
                _lastReadyUpdate = Option<UpdateInfo>.None;
                _repository.Delete<UpdateInfo>();
            }
        }
    }

    public void StartUpdate()
    {
        lock (_lockObj)
        {
            AssertIsInitialized();

            // Does nothing unless updates are enabled, an update is ready and the system is not
            // shutting down, as checked in BeginUpdateNow.
            BeginUpdateNow("Initiated by user");
        }
    }

    public void SetHaveListeners(bool haveListeners)
    {
        lock (_lockObj)
        {
            // Only transitions matter; repeated reports of the same state change nothing.
            if (haveListeners == _haveListeners)
            {
                return;
            }

            _haveListeners = haveListeners;

            if (_haveListeners)
            {
                // A returning listener cancels the pending silent install and is shown the update
                // instead.
                _delayUpdateOnListenersGoneTimer.Stop();
                NotifyOrBeginUpdate("Listener connected");
            }
            else
            {
                // The silent install waits UpdateOnListenersGoneDelay so a brief disconnect does
                // not trigger it; the callback rechecks _haveListeners under the lock because a
                // listener may have returned meanwhile.
                _delayUpdateOnListenersGoneTimer.ScheduleOnce(
                    _options.UpdateOnListenersGoneDelay,
                    () =>
                    {
                        lock (_lockObj)
                        {
                            if (!_haveListeners)
                            {
                                NotifyOrBeginUpdate($"No listeners for {_options.UpdateOnListenersGoneDelay}");
                            }
                        }
                    });
            }
        }
    }

    /// <summary>
    /// Starts or stops the adapter's periodic check; every caller holds _lockObj.
    /// </summary>
    private void ApplyDownloadState(bool enabled)
    {
        if (enabled == _isUpdateCheckRunning)
        {
            return;
        }

        _isUpdateCheckRunning = enabled;

        if (_isUpdateCheckRunning)
        {
            _updateAdapter.StartCheckingForDownload(_options.CheckForUpdatesPeriod, _version, _options.UpdateChannel, _options.InstallerFileCertificate);
        }
        else
        {
            _updateAdapter.StopChecking();
        }

    }

    /// <summary>
    /// Does nothing when updates are disabled or none is downloaded, raises UpdateReady when
    /// listeners are connected, and otherwise installs at once; every caller holds _lockObj.
    /// </summary>
    private void NotifyOrBeginUpdate(string logMsg)
    {
        _log.Info($"Notifying or beginning update if valid state: " +
                        $"HaveListeners: {_haveListeners}, " +
                        $"Reason: '{logMsg}', " +
                        $"UpdateEnabled: {_settings.IsUpdateEnabled}, " +
                        $"UpdateDownloaded: {_lastReadyUpdate.HasValue}");

        if (!_settings.IsUpdateEnabled || !_lastReadyUpdate.HasValue)
        {
            return;
        }

        if (_haveListeners)
        {
            if (_settings.IsForcedAfterMaxTimeout)
            {
                // Each call moves the deadline forward; a timer scheduled earlier that fires
                // before it finds _willBeForcedAt still in the future and does nothing.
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

    private async void BeginUpdateNow(string logMsg)
    {
        _log.Info($"Entering update. Reason: '{logMsg}', AlreadyUpdating: {_isUpdating}");

        // Repeat triggers while a retry loop waits, such as the forced timer or another
        // notification, return here.
        if (_isUpdating)
        {
            return;
        }

        // Loop conditions are copied here and refreshed under the lock after each attempt, so
        // changes take effect at the next iteration.
        var localIsUpdateEnabled = _settings.IsUpdateEnabled;
        var localIsUpdateDownloaded = _lastReadyUpdate.HasValue;
        var isSystemStopping = NativeMethods.IsSystemStopping();
        try
        {
            _isUpdating = true;

            for (var i = 0; localIsUpdateEnabled && localIsUpdateDownloaded &&
                            !isSystemStopping; i++)
            {
                await ExecuteUpdate(logMsg);

                // Wait grows geometrically and is capped: with UpdateAttemptTimeout 1 minute, rate
                // 2 and maximum 10 minutes, the waits are 1, 2, 4, 8, 10, 10 minutes.
                await Task.Delay(TimeSpan.FromTicks((long)Math.Min(_options.UpdateAttemptTimeout.Ticks * Math.Pow(_options.UpdateAttemptTimeoutsGrowthRate, i), _options.MaxUpdateAttemptTimeout.Ticks)));

                _log.Warn("The service wasn't stopped by the installation");

                lock (_lockObj)
                {
                    // With listeners connected, silent retries stop; if the forced deadline has
                    // passed, the update is announced again rather than installed here.
                    if (_haveListeners)
                    {
                        if (_dateTime.Now >= _willBeForcedAt)
                        {
                            NotifyOrBeginUpdate("Force update failed");
                        }

                        break;
                    }

                    // Without listeners the loop keeps retrying while updates stay enabled and
                    // downloaded and the system is not shutting down.
                    localIsUpdateEnabled = _settings.IsUpdateEnabled;
                    localIsUpdateDownloaded = _lastReadyUpdate.HasValue;
                    isSystemStopping = NativeMethods.IsSystemStopping();
                }
            }
        }
        finally
        {
            _log.Info($"Exiting update. Reason: '{logMsg}', " +
                            $"HaveListeners: {_haveListeners}, " +
                            $"UpdateEnabled: {localIsUpdateEnabled}, " +
                            $"UpdateDownloaded: {localIsUpdateDownloaded}, " +
                            $"PcShuttingDown: {isSystemStopping}");

            _isUpdating = false;
        }
    }

    /// <summary>
    /// Records the attempt time before launching, so Init after a restart within the prevention
    /// window does not start another install.
    /// </summary>
    private async Task ExecuteUpdate(string logMsg)
    {
        try
        {
            await _repository.Overwrite(new UpdateLoopingPreventionInfo
            {
                InstallLastTriedAt = _dateTime.Now
            }.ToOption());

            bool localHaveListeners;
            lock (_lockObj)
            {
                localHaveListeners = _haveListeners;
            }

            _log.Info($"Starting update process. Reason: '{logMsg}', HaveListeners: {localHaveListeners}");

            // With listeners the installer gets InstallerSleepBeforeAppProcessKill and is told to
            // relaunch the app; without them it gets no sleep and no relaunch.
            _updateAdapter.BeginUpdate(
                localHaveListeners ? _options.InstallerSleepBeforeAppProcessKill : null, 
                localHaveListeners, 
                _options.UpdateChannel, 
                _options.InstallerFileCertificate);
        }
        catch (Exception e)
        {
            // All failures are swallowed so the retry loop goes on; DomainException types get no
            // extra error log here.
            if (e is not DomainException)
            {
                _log.Error("Update failed", e);
            }
        }
    }

    private void OnForceUpdateTimer()
    {
        lock(_lockObj)
        {
            // Rechecks because a settings change clears _willBeForcedAt and later notifications
            // move it; a null deadline compares false and skips the install.
            if (_willBeForcedAt <= _dateTime.Now)
            {
                BeginUpdateNow($"Forced timer expired");
            }
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling method, so the message names e.g. ApplyOrgSettings.
    /// </summary>
    private void AssertIsInitialized([CallerMemberName] string methodName = null)
    {
        if (!_isInitDone)
        {
            throw new InvalidOperationException("Init must be called before " + methodName);
        }
    }


    private void OnUpdateReady(object sender, UpdateInfo updateInfo)
    {
        lock (_lockObj)
        {
            // Ignores updates while disabled, and any report equal to the update already held.
            if (!_settings.IsUpdateEnabled || _lastReadyUpdate.Equals(updateInfo))
            {
                return;
            }

            // A new update clears the looping record, so Init on the next start may install it
            // even inside the prevention window.
            _repository.Delete<UpdateLoopingPreventionInfo>();
            _repository.Overwrite(_lastReadyUpdate = updateInfo.ToOption());

            NotifyOrBeginUpdate("Got update");
        }
    }
}
