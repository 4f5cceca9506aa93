/*
 * Periodically checks an update service for a newer app version on a chosen channel, downloads it
 * when needed, and raises UpdateReady once for each distinct ready update.
 * StartCheckingForDownload stores the parameters and schedules a check almost at once. Each check
 * reschedules itself after the period while the stored parameters still match the ones it started
 * with. StopChecking clears them and stops the timer. One lock guards the parameters and the last
 * announced update, and it is not held across the awaited network calls, so failures are only
 * logged and the cycle goes on.
 */
using System;
using System.Text;
using Flare.Net;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Update.Models;
using CalsaTra.Service.Timer;
using UpdateInfo = CalsaTra.Service.Update.Models.UpdateInfo;
using CertificateInfo = CalsaTra.Service.Update.Models.CertificateInfo;

namespace CalsaTra.Service.Update
{
    public partial class FlareUpdateAdapter : IUpdateAdapter
    {
        private readonly ILog _log;
        private readonly IFlareUpdater _flareUpdater;
        private readonly ITimer _timer;

        private readonly object _lockObject = new object();
        private UpdateInfo _lastReadyUpdate;
        /// <summary>
        /// Null means checking is stopped; the whole tuple is compared so a check in flight can
        /// tell that Stop or a Start with other values happened meanwhile.
        /// </summary>
        private (TimeSpan checkForUpdatesPeriod, Version currentAppVersion, UpdateChannel updateChannelOriginal, CertificateInfo? certificateOriginal)? _downloadParams;

        public FlareUpdateAdapter(ILog log, IFlareUpdater flareUpdater, ITimer timer)
        {
            _log = log;
            _flareUpdater = flareUpdater;
            _timer = timer;
        }

        public event EventHandler<UpdateInfo>? UpdateReady;

        public event EventHandler? UpdateStarted;

        public void StartCheckingForDownload(TimeSpan checkForUpdatesPeriod, Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo? certificate)
        {
            lock (_lockObject)
            {
                _downloadParams = (checkForUpdatesPeriod, currentAppVersion, updateChannel, certificate);
                // A 1 ms delay starts the first check without waiting a full period; a check still
                // running with different old values will neither raise UpdateReady nor reschedule.
                _timer.ScheduleOnce(TimeSpan.FromMilliseconds(1), SafeCheckForUpdate);
            }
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
        /// The parameters are copied under the lock so the awaited calls below run without holding
        /// it.
        /// </summary>
        private async void SafeCheckForUpdate()
        {
            TimeSpan checkForUpdatesPeriod;
            Version currentAppVersion;
            UpdateChannel updateChannelOriginal;
            CertificateInfo? certificateOriginal;

            lock (_lockObject)
            {
                // This return is outside the try, so a check that fires after StopChecking ends
                // the loop without rescheduling.
                if (!_downloadParams.HasValue)
                {
                    return;
                }
                (checkForUpdatesPeriod, currentAppVersion, updateChannelOriginal, certificateOriginal) = _downloadParams.Value;
            }

            try
            {
                var updateChannelFlare = updateChannelOriginal.ToFlareString();
                var updateInfoFlare = await _flareUpdater.CheckForUpdateAsync(currentAppVersion, updateChannelFlare);

                // Even with no update available, the finally block still schedules the next check.
                if (!updateInfoFlare.UpdateAvailable)
                {
                    return;
                }

                if (!updateInfoFlare.UpdateDownloaded)
                {
                    // Downloads only when the service reports the update is not yet downloaded; a
                    // supplied certificate is mapped for installer verification.
                    updateInfoFlare = await _flareUpdater.DownloadUpdateAsync(certificateOriginal != null ? Map(certificateOriginal) : null, currentAppVersion, updateChannelFlare);
                }

                lock (_lockObject)
                {
                    // Discards the result if the parameters changed during the awaits, so a stale
                    // channel or version is never announced.
                    if (IsDownloadParamsChanged())
                    {
                        return;
                    }

                    var readyUpdate = Map(updateInfoFlare, currentAppVersion, updateChannelOriginal);
                    // For example, finding the same version again on the next period yields an
                    // equal value and raises no second event.
                    if (readyUpdate.Equals(_lastReadyUpdate))
                    {
                        // update was already downloaded, nothing changed, ignore it
                        return;
                    }

                    _lastReadyUpdate = readyUpdate;
                    // Handlers run while the lock is held.
                    UpdateReady?.Invoke(this, readyUpdate);
                }
            }
            catch (FlareException exception)
            {
                // A FlareException is logged as a warning and anything else as an error; neither
                // stops the periodic checks.
                _log.Warn("Exception while checking or downloading update.", exception);
            }
            catch (Exception exception)
            {
                _log.Error("Exception while checking or downloading update.", exception);
            }
            finally
            {
                lock (_lockObject)
                {
                    if (!IsDownloadParamsChanged())
                    {
                        // After StopChecking, _downloadParams is null, so no further check is
                        // scheduled.
                        _timer.ScheduleOnce(checkForUpdatesPeriod, SafeCheckForUpdate);
                    }
                }
            }

            // The tuple comparison is elementwise against the values copied at the start of this
            // check.
            bool IsDownloadParamsChanged()
            {
                return !_downloadParams.HasValue ||
                       _downloadParams != (checkForUpdatesPeriod, currentAppVersion, updateChannelOriginal, certificateOriginal);
            }
        }

        /// <summary>
        /// AppVersionWhenGotUpdate records the version the check was made from, not the update's
        /// version.
        /// </summary>
        private static UpdateInfo Map(Flare.Net.UpdateInfo updateInfo, Version currentAppVersion, UpdateChannel updateChannel)
        {
            return new UpdateInfo
            {
                Title = updateInfo.Title,
                UpdateVersion = updateInfo.Version,
                AppVersionWhenGotUpdate = currentAppVersion,
                Channel = updateChannel
            };
        }

        /// <summary>
        /// With a 1.5 s delay and restart requested, this yields "DELAYMILLISECONDS=1500
        /// RUNAPPONCOMPLETION=Y". A null or non-positive delay adds nothing, and milliseconds are
        /// truncated to int.
        /// </summary>
        private static string MapArgsToInstallerCmdLineArgs(TimeSpan? delay, bool mustStartAfterUpdate)
        {
            var builder = new StringBuilder();

            if (delay > TimeSpan.Zero)
            {
                builder.Append($"DELAYMILLISECONDS={(int)delay.Value.TotalMilliseconds} ");
            }

            if (mustStartAfterUpdate)
            {
                builder.Append("RUNAPPONCOMPLETION=Y ");
            }

            if (builder.Length > 0)
            {
                // remove last space
                builder.Length--;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Copies the thumbprint, name and issuer OID into the file-signing library's certificate
        /// type.
        /// </summary>
        private static Melranex.Common.Validation.FileSigning.CertificateInfo Map(CertificateInfo ci)
        {
            return new Melranex.Common.Validation.FileSigning.CertificateInfo(
                ci.CertificateThumbprint,
                ci.CertificateName,
                ci.IssuerOid);
        }

        private void RaiseUpdateStarted()
        {
            // The updater, not this adapter, is passed as the event sender.
            UpdateStarted?.Invoke(_flareUpdater, EventArgs.Empty);
        }
    }
}
