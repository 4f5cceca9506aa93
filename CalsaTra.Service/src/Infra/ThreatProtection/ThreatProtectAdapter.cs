/*
 * Drives PrineVan file protection for the service. Reenable creates the SDK when needed, sets its
 * token and API address, then either enables file protection or updates its settings. Disable
 * stops file protection and disposes the SDK. _isInitSuccessful and _fileProtection record how far
 * setup got, so each later call continues from there. SDK callbacks are forwarded: token errors to
 * TokenError, scan ends to FileScanned, and log events to the service log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using DalnoTro.Utils;
using PrineVan;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.ThreatProtection.Models;
using Action = PrineVan.Action;
using FileInfo = PrineVan.FileInfo;
using ThreatProtect = CalsaTra.Service.Domain.ThreatProtection.ThreatProtect;
using ThreatProtectReporting = CalsaTra.Service.Domain.ThreatProtection.ThreatProtectReporting;

namespace CalsaTra.Service.Infra.ThreatProtection
{
    /// <summary>
    /// Adapts the PrineVan SDK to both domain adapter interfaces. All enable and disable work
    /// runs through one task queue and under one lock, so SDK setup and teardown never overlap.
    /// </summary>
    public class ThreatProtectAdapter : 
        ThreatProtect.IThreatProtectAdapter,
        ThreatProtectReporting.IThreatProtectAdapter
    {
        /// <summary>
        /// Paths and driver settings are passed to the SDK unchanged; WritablePath is created in
        /// Init if missing.
        /// </summary>
        public class Options
        {
            public Options(string writablePath, string quarantineFolder, string appInstallationFolderToFindNativeLibraries, 
                string driverName, string driverAltitude)
            {
                WritablePath = writablePath;
                QuarantineFolder = quarantineFolder;
                AppInstallationFolderToFindNativeLibraries = appInstallationFolderToFindNativeLibraries;
                DriverName = driverName;
                DriverAltitude = driverAltitude;
            }
                
            public string WritablePath { get; }
            public string QuarantineFolder { get; }
            public string AppInstallationFolderToFindNativeLibraries { get; }
            public string DriverName { get; }
            public string DriverAltitude { get; }
        }

        private readonly Options _options;
        private readonly object _lockObj = new object();
        private readonly TaskQueue _taskQueue = new TaskQueue();
        private readonly ILog _log;
        /// <summary>
        /// Created by Init and disposed by DisposeSdkSafe but not cleared, so _isInitSuccessful,
        /// not a null check, tells whether it is usable.
        /// </summary>
        private PrineVan.PrineVan _sdk;
        /// <summary>
        /// Null while file protection is not running; SetupFileProtection uses it to choose between
        /// enabling and updating.
        /// </summary>
        private FileProtection _fileProtection;
        /// <summary>
        /// Allows one retry per enable attempt: set before the first try, cleared once the driver
        /// installs or when the retry starts.
        /// </summary>
        private bool _retryOnDriverInstallFail;
        /// <summary>
        /// True from a successful Init until DisposeSdkSafe.
        /// </summary>
        private bool _isInitSuccessful;

        public ThreatProtectAdapter(Options options, ILog log)
        {
            _options = options;
            _log = log;
        }

        /// <summary>
        /// Both events are raised from inside the SDK callbacks, outside the task queue and lock.
        /// </summary>
        public event EventHandler<(DownloadInfo info, bool isMalware)>? FileScanned;

        public event EventHandler<ulong>? TokenError;

        public void Reenable(string token, ThreatProtectConfig config)
        {
            // Only enqueues the work and returns; failures are reported only in the log.
            _taskQueue.Enqueue(_ => SyncTask.Run(() =>
            {
                lock (_lockObj)
                {
                    if (!_isInitSuccessful)
                    {
                        Init();
                    }

                    // A failed Init or token setup ends the run; file protection, if running, is
                    // left as it was.
                    if (!_isInitSuccessful || !TrySetupTpSdkApi(token, config.TpBaseAddress))
                    {
                        return;
                    }

                    // The first successful run enables file protection; later runs only update
                    // deep scan upload and machine learning, while the folder, driver and scanners
                    // keep their first values.
                    SetupFileProtection(config);
                }
            }));
        }

        public void Disable()
        {
            _taskQueue.Enqueue(_ => SyncTask.Run(() =>
            {
                lock (_lockObj)
                {
                    // Nothing to tear down when the SDK never started or was already disposed.
                    if (!_isInitSuccessful)
                    {
                        return;
                    }

                    // File protection comes from the SDK, so it is stopped before the SDK is
                    // disposed.
                    DisableFileProtection();
                    DisposeSdkSafe();
                }
            }));
        }

        private void DisableFileProtection()
        {
            try
            {
                _log.Info("Disabling File Protection.");
                // Reverses enabling: stop, uninstall the driver, disable. A failing step skips the
                // rest, but the field is still cleared.
                _fileProtection?.Stop();
                _fileProtection?.UninstallFileSystemDriver();
                _fileProtection?.Disable();
            }
            catch (Exception e)
            {
                _log.Error("Could not disable File Protection.", e);
            }
            finally
            {
                // Cleared even on failure, so the next Reenable enables anew instead of updating a
                // half-stopped object.
                _fileProtection = null;
            }
        }

        [HandleProcessCorruptedStateExceptions] // Catches AccessViolationException
        private void Init()
        {
            try
            {
                Directory.CreateDirectory(_options.WritablePath);
                _log.Info($"Current process architecture: {System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}");
                // Callbacks are set as the SDK object is created, before any token or file
                // protection setup.
                _sdk = new PrineVan.PrineVan(_options.WritablePath, _options.AppInstallationFolderToFindNativeLibraries)
                {
                    OnTokenError = OnTokenError,
                    OnLogEvent = OnLogEvent
                };
                // Stays false if anything above throws, so the next Reenable tries Init again.
                _isInitSuccessful = true;
            }
            catch (Exception e)
            {
                _log.Error("Threat Protection failed to start", e);
            }
        }

        private void DisposeSdkSafe()
        {
            try
            {
                _log.Info("Disabling Threat Protect.");
                // Cleared before Dispose, so even a throwing Dispose leads the next Reenable to
                // create a new SDK.
                _isInitSuccessful = false;
                _sdk.Dispose();
            }
            catch (Exception e)
            {
                _log.Error("Threat Protection sdk failed to dispose.", e);
            }
        }

        private bool TrySetupTpSdkApi(string token, Uri baseApiUrl)
        {
            try
            {
                _sdk.SetApiToken(token);
                // Trailing slashes are removed: a root address, whose string form ends in '/', is
                // passed without it.
                _sdk.SetApiUrl(baseApiUrl.ToString().TrimEnd('/'));
            }
            catch (Exception e)
            {
                _log.Error("Threat Protect sdk api setup failed.", e);
                return false;
            }

            return true;
        }

        private void SetupFileProtection(ThreatProtectConfig config)
        {
            if (_fileProtection == null)
            {
                _retryOnDriverInstallFail = true;
                EnableFileProtection(config);
                return;
            }

            UpdateFileProtectionConfiguration(config);
        }

        private void EnableFileProtection(ThreatProtectConfig config)
        {
            try
            {
                _fileProtection = _sdk.EnableFileProtection(
                    _options.QuarantineFolder,
                    _options.DriverName,
                    _options.DriverAltitude);
                // The retry flag is cleared right after the driver installs, so a failure in the
                // steps after it is not retried.
                _fileProtection.InstallFileSystemDriver();
                _retryOnDriverInstallFail = false;
                _fileProtection.OnMalwareDetected = OnMalwareDetected;
                _fileProtection.OnScanEnd = OnScanEnd;
                _fileProtection.Start();
                _fileProtection.AllowFileUpload(config.IsDeepScanEnabled);
                SetMachineLearningEnabled(_fileProtection, config.IsMachineLearningEnabled);
                _fileProtection.EnableScanner(Scanner.Hash, true);
                _fileProtection.EnableScanner(Scanner.Pdf, true);
            }
            catch (Exception e)
            {
                // The partly built file protection is torn down before retrying or giving up.
                DisableFileProtection();
                if (_retryOnDriverInstallFail)
                {
                    _retryOnDriverInstallFail = false;
                    _log.Info("Retrying enable File Protection.", e);
                    // Recursion is at most one level deep because the flag was cleared first.
                    // Trace: the install throws, teardown runs, and the retry starts; if the retry
                    // throws, the error is logged and the SDK disposed, and the next Reenable
                    // starts from Init.
                    EnableFileProtection(config);
                }
                else
                {
                    _log.Error("Could not start File Protection.", e);
                    DisposeSdkSafe();
                }
            }
        }

        private void UpdateFileProtectionConfiguration(ThreatProtectConfig config)
        {
            try
            {
                // Failures are only logged; a setting applied before the failure stays applied.
                _fileProtection.AllowFileUpload(config.IsDeepScanEnabled);                
                SetMachineLearningEnabled(_fileProtection, config.IsMachineLearningEnabled);
            }
            catch (Exception e)
            {
                _log.Error("Could not update File Protect configuration.", e);
            }
        }

        private void OnTokenError(ulong errorId)
        {
            TokenError?.Invoke(this, errorId);
        }

        private void OnLogEvent(ulong unixTimeStampNs, LogLevel level, string sourceModule, string message, List<LogField> metaData)
        {
            // Example: two fields give "(Name: a, Value: 1), (Name: b, Value: 2)".
            var metaDataJoined = string.Join(", ", metaData.Select(md => $"(Name: {md.Name}, Value: {md.Value})"));
            var formattedMessage = $"Level: {level}; " +
                                   $"Message: {message}; " +
                                   $"Source Module: {sourceModule}, " +
                                   $"MetaData: [{metaDataJoined}]; " +
                                   $"UnixTimeStamp in ns: {unixTimeStampNs}";

            // Any other level is not logged.
            switch (level)
            {
                case LogLevel.Error:
                    _log.Error(formattedMessage);
                    break;
                case LogLevel.Warning:
                    _log.Warn(formattedMessage);
                    break;
                case LogLevel.Information:
                    _log.Info(formattedMessage);
                    break;
            }
        }

        private Action OnMalwareDetected(FileInfo info, List<ScanResult> scanResult)
        {
            // Every detection is quarantined, whatever the scan results say.
            return Action.Quarantine;
        }

        private void OnScanEnd(FileInfo info, List<ScanResult> list)
        {
            // isMalware is true when any result has Malware status; a null list gives false.
            FileScanned?.Invoke(this, 
                (Map(info, list), list?.Any(x => x.Status is ScanStatus.Malware) == true));
        }

        private static void SetMachineLearningEnabled(FileProtection fileProtection, bool isMachineLearningEnabled)
        {
            if (isMachineLearningEnabled)
            {
                fileProtection.EnableMlModel();
            }
            else
            {
                fileProtection.DisableMlModel();
            }
        }

        private static DownloadInfo Map(FileInfo info, List<ScanResult>? scanResult)
        {
            // Id is a new GUID per scan, and ScanEndedAt is the local clock when the callback
            // runs, not a time from the SDK.
            return new DownloadInfo
            {
                Id = Guid.NewGuid().ToString(),
                ScanEndedAt = DateTimeOffset.Now,
                Filename = info.FilePath,
                DownloadOrigin = info.WhereFrom,
                FileScans = Map(scanResult)
            };
        }

        private static FileScanDetails[] Map(List<ScanResult>? scanResult)
        {
            if (scanResult == null || scanResult.Count == 0)
            {
                return Array.Empty<FileScanDetails>();
            }

            // Descending order on a bool puts malware results first and keeps the rest in their
            // order, so the cap of 100 keeps every malware result up to 100. Example: 150 results
            // with 3 malware give those 3 and the first 97 others.
            return scanResult
                .OrderByDescending(sr => sr.Status is ScanStatus.Malware)
                .Take(100)
                .Select(sr => new FileScanDetails
                {
                    IsMalware = sr.Status is ScanStatus.Malware,
                    StatusString = sr.Status.ToString(),
                    Error = (uint)sr.Details.UserMessageId,
                    Filename = sr.FileName,
                    FileSize = sr.FileSize,
                    ScanDuration = sr.ScanDuration,
                    MalwareName = sr.Details.UserMessage
                }).ToArray();
        }
    }
}
