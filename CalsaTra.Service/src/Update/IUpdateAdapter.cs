using System;
using CalsaTra.Service.Update.Models;

namespace CalsaTra.Service.Update
{
    public interface IUpdateAdapter
    {
        /// <summary>
        /// Raised with the updater as sender.
        /// </summary>
        event EventHandler? UpdateStarted;

        /// <summary>
        /// Gets invoked when new update is ready for installation.
        /// </summary>
        event EventHandler<UpdateInfo>? UpdateReady;

        /// <summary>
        /// Starts checking for new updates with specified period. It keeps checking until <see cref="StopChecking"/> is called,
        /// even if there are new updates. Errors during update check are logged and do not stop checking.
        /// </summary>
        /// <param name="checkForUpdatesPeriod">Period between checks for update</param>
        /// <param name="currentAppVersion">Version currently installed to be checked against update</param>
        /// <param name="updateChannel">Channel to get updates from</param>
        /// <param name="certificate">Certificate to verify installer</param>
        void StartCheckingForDownload(TimeSpan checkForUpdatesPeriod, Version currentAppVersion, UpdateChannel updateChannel, CertificateInfo? certificate);

        /// <summary>
        /// Cancels <see cref="StartCheckingForDownload"/>.
        /// </summary>
        void StopChecking();

        /// <summary>
        /// Executes inner update utility to install update (it kills current application instance and runs installer).
        /// This method returns immediately and results cannot be handled.
        /// </summary>
        /// <param name="installerSleepBeforeAppProcessKill">Time to sleep (if any) before killing all app processes</param>
        /// <param name="relaunchAppAfterUpdate">Whether to start the app again after the update</param>
        /// <param name="updateChannel">Channel to get update from</param>
        void BeginUpdate(TimeSpan? installerSleepBeforeAppProcessKill, bool relaunchAppAfterUpdate, UpdateChannel updateChannel, CertificateInfo? installerFileCertificate);
    }
}
