using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Flare.Net;
using Melranex.Common.Validation.FileSigning;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using static CalsaTra.Service.Domain.Update.Updates;
using DalnoTro.Utils;
using UpdateInfo = CalsaTra.Service.Domain.Update.Models.UpdateInfo;
using UpdateChannel = CalsaTra.Service.Domain.Update.Models.UpdateChannel;
using CertificateInfo = CalsaTra.Service.Domain.Update.Models.CertificateInfo;

namespace CalsaTra.Service.Infra.Update
{
    /// <summary>
    /// Runs automatic polling on the one-shot timer and answers user-started checks, routing both
    /// through one gate so only a single check reaches Flare at a time.
    /// </summary>
    public class FlareUpdateAdapter : IUpdateAdapter
    {
        private readonly ILog _log;
        private readonly IFlareUpdater _flareUpdater;
        private readonly ITimer _timer;

        // Reads and writes of the whole set occur together, under '_lockObject'.
        // The set being empty means checks are stopped, and no adjustment may run past that.
        private (TimeSpan period, Version version, UpdateChannel channel, CertificateInfo certificate)? _downloadParams;

        // More than one user check can be queued while a check is already being executed.
        // One outcome must be delivered to the user for each such request, and the queued
        // ones need not re-check since they ask for the newest update anyway.
        // Set by the user request thread; consumed by whichever thread executes the check.
        private int _isUserAwaitingOutcome;

        private readonly object _lockObject = new object();
        private readonly AsyncLock _checkGate = new();

        public event EventHandler<UpdateInfo> UpdateReady;
        public event EventHandler UpdateStarted;
        public event EventHandler<UpdateInfo> OneShotUpdateReady;
        public event EventHandler OneShotCheckFoundNothing;
        public event EventHandler OneShotCheckFailed;

        public FlareUpdateAdapter(ILog log, IFlareUpdater flareUpdater, ITimer timer)
        {
            _log = log;
            _flareUpdater = flareUpdater;
            _timer = timer;
        }

        #region IUpdateAdapter

        public void StartCheckingForDownload(
            TimeSpan checkForUpdatesPeriod, Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo certificate)
        {
            lock (_lockObject)
            {
                _downloadParams = (checkForUpdatesPeriod, currentAppVersion, updateChannel, certificate);
                // Run as soon as possible on the timer thread and while the lock is held,
                // so that a concurrent stop cannot slip in between and the first check
                // cannot read back an empty set.
                _timer.ScheduleOnce(TimeSpan.FromMilliseconds(1), PollForUpdate);
            }
        }

        public void CheckForDownloadOnce(
            Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo certificate)
        {
            // The flag is set before queuing, so a check already holding the gate may answer this
            // request through PublishToUser.
            Interlocked.Exchange(ref _isUserAwaitingOutcome, 1);
            // The returned task is not awaited; its own catch turns any failure into a user-facing
            // outcome, so nothing escapes unobserved.
            RunUserRequestedCheck(currentAppVersion, updateChannel, certificate);
        }

        public void StopChecking()
        {
            lock (_lockObject)
            {
                _downloadParams = null;
                _timer.Stop();
            }
        }

        /// <summary>
        /// Hands the downloaded update of the channel to Flare's installer and reports it started.
        /// </summary>
        public void BeginUpdate(TimeSpan? installerSleepBeforeAppProcessKill, bool relaunchAppAfterUpdate,
            UpdateChannel updateChannel, CertificateInfo installerFileCertificate)
        {
            _flareUpdater.InstallUpdateAsync(
                Map(installerFileCertificate),
                updateChannel.ToFlareString(),
                MapArgsToInstallerCmdLineArgs(installerSleepBeforeAppProcessKill, relaunchAppAfterUpdate)).GetAwaiter().GetResult();
            OnUpdateStarted();
        }

        /// <summary>
        /// Runs right away outside of the timer thread.
        /// Awaits an in-flight check first, since 'Flare.Net' is not safe to call
        /// from multiple threads and the client can only have one check in the pipeline at once.
        /// </summary>
        private async Task RunUserRequestedCheck(Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo certificate)
        {
            try
            {
                using (await _checkGate.LockAsync())
                {
                    // An automatic check, or another queued user check that ran first,
                    // already using the newest state is enough.
                    if (Volatile.Read(ref _isUserAwaitingOutcome) == 0)
                    {
                        return;
                    }

                    var (outcome, offeredUpdate) = await CheckAndDownload(
                        currentAppVersion, updateChannel, certificate, isUserRequested: true, isStillCurrent: () => true);
                    PublishToUser(outcome, offeredUpdate);
                }
            }
            catch (Exception e)
            {
                _log.Error("User requested check failed outside of the update check.", e);
                PublishToUser(CheckOutcome.Errored, null);
            }
        }

        #endregion

        #region TimedPolling

        private async Task PollForUpdate()
        {
            // Checks on different threads must not run at once: 'Flare.Net' documents its API
            // as not thread safe, and the client can only have one check in the pipeline.
            // An automatic check is skipped while another check holds the gate.
            // The parameters are read under the lock before that, and further polling
            // is scheduled only if they are still the same afterwards.
            TimeSpan checkForUpdatesPeriod;
            Version currentAppVersion;
            UpdateChannel updateChannelOriginal;
            CertificateInfo certificateOriginal;
            lock (_lockObject)
            {
                _log.Info($"PollForUpdate starting with params: " +
                          $"CheckForUpdatesPeriod={_downloadParams?.period}; " +
                          $"CurrentAppVersion={_downloadParams?.version}; " +
                          $"UpdateChannel={_downloadParams?.channel}; " +
                          $"CertificateThumbprint={_downloadParams?.certificate.CertificateThumbprint}.");
                if (_downloadParams == null)
                {
                    return;
                }

                (checkForUpdatesPeriod, currentAppVersion, updateChannelOriginal, certificateOriginal) = _downloadParams.Value;
            }

            try
            {
                // The skip happens when a user check holds the gate; the finally block still
                // reschedules, so polling goes on after the skipped round.
                await _checkGate.DoIfNotLocked(RunCheck);
            }
            finally
            {
                lock (_lockObject)
                {
                    // A stop or a new start since the parameters were read clears or replaces the
                    // set; rescheduling then would bring back stopped polling or run a second
                    // chain beside the one the new start scheduled.
                    if (IsStillCurrent())
                    {
                        _timer.ScheduleOnce(checkForUpdatesPeriod, PollForUpdate);
                    }
                }
            }

            bool IsStillCurrent()
            {
                // The lock is re-entrant, so this is also safe to call from the finally block that
                // already holds it.
                lock (_lockObject)
                {
                    return _downloadParams != null &&
                           _downloadParams.Value.period == checkForUpdatesPeriod &&
                           _downloadParams.Value.version == currentAppVersion &&
                           _downloadParams.Value.channel == updateChannelOriginal &&
                           ReferenceEquals(_downloadParams.Value.certificate, certificateOriginal);
                }
            }

            async Task RunCheck()
            {
                var (outcome, newestUpdateInfo) = await CheckAndDownload(
                    currentAppVersion, updateChannelOriginal, certificateOriginal, isUserRequested: false, isStillCurrent: IsStillCurrent);
                if (outcome == CheckOutcome.UpdateOffered)
                {
                    // Automatic checks only raise UpdateReady; a user waiting at the same time is
                    // not answered here and gets a separate check once the gate frees.
                    UpdateReady?.Invoke(this, newestUpdateInfo);
                }
            }
        }
        #endregion

        private async Task<(CheckOutcome, UpdateInfo)> CheckAndDownload(
            Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo certificate,
            bool isUserRequested, Func<bool> isStillCurrent)
        {
            try
            {
                // Flare buckets clients by channel as a plain string tag.
                string updateChannelFlare = updateChannel.ToFlareString();

                var updateInfo = await _flareUpdater.CheckForUpdateAsync(currentAppVersion, updateChannelFlare);
                _log.Info($"Remote info: Version={updateInfo.Version}; Title={updateInfo.Title}; " +
                          $"UpdateAvailable={updateInfo.UpdateAvailable}; UpdateDownloaded={updateInfo.UpdateDownloaded}; " +
                          $"UserRequested={isUserRequested}.");
                if (!updateInfo.UpdateAvailable)
                {
                    return (CheckOutcome.NothingToOffer, null);
                }

                // Downloading happens in advance so that installing may take only the shortest of time.
                // The CalsaTraService could get killed due to SCM windows service stop timeout.
                if (!updateInfo.UpdateDownloaded)
                {
                    updateInfo = await _flareUpdater.DownloadUpdateAsync(
                        Map(certificate), currentAppVersion, updateChannelFlare);

                    if (!updateInfo.UpdateDownloaded)
                    {
                        _log.Warn("Download completed without a downloaded update.");
                        return (CheckOutcome.Errored, null);
                    }
                }

                _log.Info($"Info after download: Version={updateInfo.Version}; Title={updateInfo.Title}; " +
                          $"UpdateAvailable={updateInfo.UpdateAvailable}; UpdateDownloaded={updateInfo.UpdateDownloaded}.");

                // Stopped or reconfigured while the download was in progress.
                if (!isStillCurrent())
                {
                    return (CheckOutcome.NothingToOffer, null);
                }

                var newestUpdateInfo = Map(updateInfo, currentAppVersion, updateChannel);
                _log.Info($"Newest mapped: Version={newestUpdateInfo.UpdateVersion}; Title={newestUpdateInfo.Title}; " +
                          $"AppVersionWhenGotUpdate={newestUpdateInfo.AppVersionWhenGotUpdate}");

                return (CheckOutcome.UpdateOffered, newestUpdateInfo);
            }
            catch (FlareException fe)
            {
                _log.Warn("Exception while checking or downloading update.", fe);
                return (CheckOutcome.Errored, null);
            }
            catch (Exception e)
            {
                _log.Error("Exception while checking or downloading update.", e);
                return (CheckOutcome.Errored, null);
            }
        }

        private void PublishToUser(CheckOutcome outcome, UpdateInfo offered)
        {
            // Exchange clears the flag atomically, so of several racing publishers only one
            // answers each pending request.
            if (Interlocked.Exchange(ref _isUserAwaitingOutcome, 0) == 0)
            {
                return;
            }

            try
            {
                switch (outcome)
                {
                    case CheckOutcome.UpdateOffered:
                        OneShotUpdateReady?.Invoke(this, offered);
                        break;
                    case CheckOutcome.Errored:
                        _log.Info("Answering a user requested check with a failure");
                        OneShotCheckFailed?.Invoke(this, EventArgs.Empty);
                        break;
                    default:
                        _log.Info("Answering a user requested check with no update found");
                        OneShotCheckFoundNothing?.Invoke(this, EventArgs.Empty);
                        break;
                }
            }
            catch
            {
                // The request was not answered, so it stays pending.
                Interlocked.Exchange(ref _isUserAwaitingOutcome, 1);
                // Rethrowing lets the caller's catch log the failure; that catch then publishes
                // Errored, which answers the restored request.
                throw;
            }
        }

        private static UpdateInfo Map(Flare.Net.UpdateInfo updateInfo, Version currentAppVersion, UpdateChannel updateChannel) =>
            new UpdateInfo
            {
                Title = updateInfo.Title,
                UpdateVersion = updateInfo.Version,
                AppVersionWhenGotUpdate = currentAppVersion,
                Channel = updateChannel
            };

        private void OnUpdateStarted()
        {
            UpdateStarted?.Invoke(_flareUpdater, EventArgs.Empty);
        }

        private static string MapArgsToInstallerCmdLineArgs(TimeSpan? delay, bool mustStartAfterUpdate)
        {
            var argsString = new StringBuilder();

            // A null delay compares as false, so it is treated like no delay.
            if (delay > TimeSpan.Zero)
            {
                // Milliseconds are cast to int; 1.5 seconds gives DELAYMILLISECONDS=1500.
                argsString.Append($"DELAYMILLISECONDS={(int)delay.Value.TotalMilliseconds} ");
            }

            if (mustStartAfterUpdate)
            {
                argsString.Append("RUNAPPONCOMPLETION=Y ");
            }
            
            if (argsString.Length > 0)
            {
                // Each option ends with a space; with both set the result is
                // "DELAYMILLISECONDS=1500 RUNAPPONCOMPLETION=Y".
                argsString.Length--; // Remove the last delimiter. ' '
            }

            return argsString.ToString();
        }

        private static Melranex.Common.Validation.FileSigning.CertificateInfo Map(CertificateInfo ci) =>
            new Melranex.Common.Validation.FileSigning.CertificateInfo
                (ci.CertificateThumbprint, ci.CertificateName, ci.IssuerOid);

        private enum CheckOutcome
        {
            UpdateOffered,
            NothingToOffer,
            Errored
        }
    }
}
