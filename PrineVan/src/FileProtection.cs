/*
 * Wraps the native file protection API in PrineVanH behind a managed class. Each handler property
 * stores the caller's delegate, stores a matching wrapper in a delegate field, and registers that
 * wrapper with the native side. When a native event fires, the wrapper turns the native file
 * record into FileInfo, decodes any JSON scan results, and calls the stored handler. For the
 * scan-start and detection events, it writes the handler's choice back through a ref byte. The
 * remaining methods forward commands and queries such as start and stop, driver install, scanner
 * and trust settings, quarantine, history and hourly stats. Most of them turn a non-Success Result
 * into NgException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Serialization;

namespace PrineVan
{
    public class FileProtection
    {
        /// <summary>
        /// Handlers supplied by the caller. Each wrapper below returns at once while its handler is
        /// null.
        /// </summary>
        private Func<FileInfo, List<ScanResult>, Action>? _onMalwareDetectedEvent;
        private Action<FileInfo, Result>? _onMalwareDeletedEvent;
        private Func<FileInfo, ScanStartAction>? _OnScanStartEvent;
        private Action<FileInfo, List<ScanResult>>? _onScanEndEvent;

        // These delegates are used in registering the callbacks in the SDK. They must be kept alive
        // until the SDK is done with them, so we keep them in member variables.
        private PrineVanH.OnMalwareDetectedEventDelegate? _onMalwareDetectedEventDelegate;
        private PrineVanH.OnMalwareDeletedEventDelegate? _onMalwareDeletedEventDelegate;
        private PrineVanH.OnScanStartEventDelegate? _OnScanStartEventDelegate;
        private PrineVanH.OnScanEndEventDelegate? _onScanEndEventDelegate;

        /// <summary>
        /// This property can only be set. Every assignment replaces the handler and registers the
        /// wrapper again. Assigning null still registers the wrapper, which then returns early and
        /// leaves the start action byte as the native side passed it.
        /// </summary>
        public Func<FileInfo, ScanStartAction>? OnScanStart
        {
            set
            {
                _OnScanStartEvent = value;
                _OnScanStartEventDelegate = OnScanStartEventWrapper;
                Result result = PrineVanH.NgSetOnScanStartEvent(_OnScanStartEventDelegate);
                if (result != Result.Success)
                {
                    // By this point the new handler is already stored in its field, even though
                    // the native side did not accept the registration.
                    throw new NgException($"Could not set OnScanStart because {result}", result);
                }
            }
        }

        /// <summary>
        /// The handler gets the file and its decoded scan results and returns an Action. The
        /// wrapper sends that Action's numeric value back to the native caller as a byte.
        /// </summary>
        public Func<FileInfo, List<ScanResult>, Action>? OnMalwareDetected
        {
            set
            {
                _onMalwareDetectedEvent = value;
                _onMalwareDetectedEventDelegate = OnMalwareDetectedEventWrapper;
                Result result = PrineVanH.NgSetOnMalwareDetectedEvent(_onMalwareDetectedEventDelegate);
                if (result != Result.Success)
                {
                    throw new NgException($"Could not set OnMalwareDetected because {result}", result);
                }
            }
        }

        /// <summary>
        /// The handler gets the file and the Result the native side reports for the deletion.
        /// Nothing is returned to native code.
        /// </summary>
        public Action<FileInfo, Result>? OnMalwareDeleted
        {
            set
            {
                _onMalwareDeletedEvent = value;
                _onMalwareDeletedEventDelegate = OnMalwareDeletedEventWrapper;
                Result result = PrineVanH.NgSetOnMalwareDeletedEvent(_onMalwareDeletedEventDelegate);
                if (result != Result.Success)
                {
                    throw new NgException($"Could not set OnMalwareDeleted because {result}", result);
                }
            }
        }

        /// <summary>
        /// The handler gets the file and its decoded scan results once a scan finishes. Nothing is
        /// returned to native code.
        /// </summary>
        public Action<FileInfo, List<ScanResult>>? OnScanEnd
        {
            set
            {
                _onScanEndEvent = value;
                _onScanEndEventDelegate = OnScanEndEventWrapper;
                Result result = PrineVanH.NgSetOnScanEndEvent(_onScanEndEventDelegate);
                if (result != Result.Success)
                {
                    throw new NgException($"Could not set OnScanEnd because {result}", result);
                }
            }
        }


        /// <summary>
        /// Native callback for scan start. It converts the record, asks the handler for a
        /// ScanStartAction and stores its numeric value in the ref byte. If no handler is set, or
        /// if anything before the assignment throws, the byte keeps the value the native side
        /// supplied.
        /// </summary>
        void OnScanStartEventWrapper(in FileInfoPtr fileInfoPtr, ref byte ScanStartAction)
        {
            if (_OnScanStartEvent == null)
            {
                return;
            }

            try
            {
                FileInfo fileInfo = new FileInfo(fileInfoPtr);
                var scanStartAction = _OnScanStartEvent(fileInfo);
                ScanStartAction = (byte)scanStartAction;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, tagged with this wrapper's name. None of them
                // propagates back to the native caller.
                Logger.LogError("file_protection", "Exception thrown",
                    Logger.Fields(
                        ("error", ex.Message),
                        ("source-location", "OnScanStartEvent")
                        ));
            }
        }

        /// <summary>
        /// Native callback for a detection. The scan results arrive as dataLength bytes of UTF-8
        /// JSON at dataPtr, and the handler's Action is returned through the ref byte.
        /// </summary>
        private void OnMalwareDetectedEventWrapper(in FileInfoPtr fileInfoPtr, IntPtr dataPtr, ulong dataLength, ref byte action)
        {
            if (_onMalwareDetectedEvent == null)
            {
                return;
            }

            try
            {
                // A null buffer from GetBytes is replaced by an empty array, so the decoding step
                // never receives null.
                var bytes = dataPtr.GetBytes(dataLength) ?? Array.Empty<byte>();
                var scanResults = Json.Deserialize<List<ScanResult>>(Encoding.UTF8.GetString(bytes));
                var fileInfo = new FileInfo(fileInfoPtr);

                // The action byte is written only after decoding, conversion and the handler have
                // all succeeded. If any of them throws, the byte stays as the native side set it.
                var cb = _onMalwareDetectedEvent(fileInfo, scanResults);
                action = (byte)cb;
            }
            catch (Exception ex)
            {
                Logger.LogError("file_protection", "Exception thrown",
                    Logger.Fields(
                        ("error", ex.Message),
                        ("source-location", "OnMalwareDetectedEvent")
                        ));
            }
        }

        /// <summary>
        /// Native callback after a deletion attempt. The native Result is forwarded to the handler
        /// unchanged.
        /// </summary>
        private void OnMalwareDeletedEventWrapper(in FileInfoPtr fileInfoPtr, Result result)
        {
            if (_onMalwareDeletedEvent == null)
            {
                return;
            }

            try
            {
                var fileInfo = new FileInfo(fileInfoPtr);
                _onMalwareDeletedEvent(fileInfo, result);
            }
            catch (Exception ex)
            {
                Logger.LogError("file_protection", "Exception thrown",
                    Logger.Fields(
                        ("error", ex.Message),
                        ("source-location", "OnMalwareDeletedEvent")
                    ));
            }
        }

        /// <summary>
        /// Native callback at scan end. It decodes the results the same way as the detection
        /// wrapper but writes nothing back.
        /// </summary>
        private void OnScanEndEventWrapper(in FileInfoPtr fileInfoPtr, IntPtr dataPtr, ulong dataLength)
        {
            if (_onScanEndEvent == null)
            {
                return;
            }

            try
            {
                var bytes = dataPtr.GetBytes(dataLength) ?? Array.Empty<byte>();
                var scanResults = Json.Deserialize<List<ScanResult>>(Encoding.UTF8.GetString(bytes));
                var fileInfo = new FileInfo(fileInfoPtr);

                _onScanEndEvent(fileInfo, scanResults);
            }
            catch (Exception ex)
            {
                Logger.LogError("file_protection", "Exception thrown",
                    Logger.Fields(
                        ("error", ex.Message),
                        ("source-location", "OnScanEndEvent")
                    ));
            }
        }
        /// <summary>
        /// The constructor is internal, so instances can only be created inside this assembly.
        /// </summary>
        internal FileProtection()
        {
        }

        /// <summary>
        /// The Result from the native call is discarded, so a failure to disable does not surface
        /// here.
        /// </summary>
        public void Disable()
        {
            PrineVanH.NgDisableFileProtection();
        }

        /// <summary>
        /// A failure throws NgException with the Result only in the message text; the Result is not
        /// passed as a separate argument.
        /// </summary>
        public void Start()
        {
            Result result = PrineVanH.NgStartFileProtection();
            if (result != Result.Success)
            {
                throw new NgException($"Could not start file protection because {result}");
            }
        }

        /// <summary>
        /// Does not throw: the native Result is returned, and the caller has to check it.
        /// </summary>
        public Result Stop()
        {
            return PrineVanH.NgStopFileProtection();
        }

        /// <summary>
        /// Like Start, a failure puts the Result only in the exception message.
        /// </summary>
        public void InstallFileSystemDriver()
        {
            Result result = PrineVanH.NgInstallFilesystemDriver();
            if (result != Result.Success)
            {
                throw new NgException($"Could not install filesystem driver because {result}");
            }
        }

        /// <summary>
        /// Does not throw: the native Result is returned as is.
        /// </summary>
        public Result UninstallFileSystemDriver()
        {
            return PrineVanH.NgUninstallFilesystemDriver();
        }

        public void EnableMlModel()
        {
            EnableScanner(Scanner.Ml, true);
        }

        public void DisableMlModel()
        {
            EnableScanner(Scanner.Ml, false);
        }

        /// <summary>
        /// Passing enable as false turns the given scanner off. EnableMlModel and DisableMlModel
        /// are shortcuts for Scanner.Ml.
        /// </summary>
        public void EnableScanner(Scanner scanner, bool enable)
        {
            Result result = PrineVanH.NgEnableScanner(scanner, enable);
            if (result != Result.Success)
            {
                throw new NgException($"Could not enable scanner because {result}", result);
            }
        }

        public void AllowFileUpload(bool allow)
        {
            Result result = PrineVanH.NgAllowFileUpload(allow);
            if (result != Result.Success)
            {
                throw new NgException($"Could not toggle file upload because {result}", result);
            }
        }

        public void CancelFileScan(Guid uuid)
        {
            // Guid.ToString() yields the hyphenated 36-character form. That form is passed as a
            // UTF-8 buffer with its length, and the buffer is disposed when the method exits.
            using var uuidUTF8 = new Utf8String(uuid.ToString());
            Result result = PrineVanH.NgCancelFileScan(uuidUTF8, uuidUTF8.Length);
            if (result != Result.Success)
            {
                throw new NgException($"Could not cancel file scan because {result}", result);
            }
        }

        /// <summary>
        /// The filter is serialized to JSON and passed as UTF-8 with its length. recordPerPage and
        /// pageToken go to the native side unchanged. The native side returns a JSON string, which
        /// is parsed into the result. Success is decided by the "result" field inside that JSON,
        /// not by a return code.
        /// </summary>
        public FileProtectionQueryResult HistoryQuery(FileProtectionScanEntryFilter scanEntryFilter, int recordPerPage, int pageToken)
        {
            var queryResult = new FileProtectionQueryResult();

            // The filter is declared before the try block so the finally block can dispose it even
            // if serialization or the native call throws. If construction fails, filter stays null
            // and the null-conditional call skips it.
            Utf8String? filter = null;
            try
            {
                filter = new Utf8String(Json.Serialize(scanEntryFilter));
                var ptr = PrineVanH.NgFileProtectionHistoryQuery(filter, filter.Length, recordPerPage, pageToken);
                // A null native string is treated as empty text before it is parsed.
                string jsonResult = ptr.GetUtf8String() ?? string.Empty;
                queryResult = Json.Deserialize<FileProtectionQueryResult>(jsonResult);
                // NgFreeString runs after the text has been read into a managed string, so the
                // parsed result no longer depends on native memory.
                PrineVanH.NgFreeString(ptr);
            }
            finally
            {
                filter?.Dispose();
            }

            // This check runs after the filter buffer has been disposed. It uses the status that
            // was deserialized from the JSON.
            if (queryResult.Result != Result.Success)
            {
                throw new NgException($"Could not query history because {queryResult.Result}", queryResult.Result);
            }

            return queryResult;
        }

        /// <summary>
        /// Parses the native JSON listing and frees the native string afterwards. No status check
        /// happens here, so callers read the result property of the returned object.
        /// </summary>
        public QuarantinedFiles ListQuarantinedFiles()
        {
            var ptr = PrineVanH.NgListQuarantinedFiles();
            string jsonResult = ptr.GetUtf8String() ?? string.Empty;
            var queryResult = Json.Deserialize<QuarantinedFiles>(jsonResult);
            PrineVanH.NgFreeString(ptr);
            return queryResult;
        }

        public void UnquarantineFile(Guid fileUuid, string restoreFolderPath, bool overwrite = false)
        {
            // The UUID is sent as the 36 ASCII bytes of its "D" (hyphenated) form, with no length
            // argument. The restore folder, by contrast, goes as a UTF-8 buffer with its length.
            var bytes = Encoding.ASCII.GetBytes(fileUuid.ToString("D"));
            using var str = new Utf8String(restoreFolderPath);
            Result result = PrineVanH.NgUnquarantineFile(bytes, str, str.Length, overwrite);
            if (result != Result.Success)
            {
                throw new NgException($"Could not unquarantine file because {result}", result);
            }
        }

        public void DeleteQuarantinedFile(Guid fileUuid)
        {
            // The UUID is encoded the same way as in UnquarantineFile.
            Result result = PrineVanH.NgDeleteQuarantinedFile(Encoding.ASCII.GetBytes(fileUuid.ToString("D")));
            if (result != Result.Success)
            {
                throw new NgException($"Could not delete quarantined file because {result}", result);
            }
        }

        public void DeleteAllQuarantinedFiles()
        {
            Result result = PrineVanH.NgDeleteAllQuarantinedFiles();
            if (result != Result.Success)
            {
                throw new NgException($"NgDeleteAllQuarantinedFiles failed: {result}", result);
            }
        }

        /// <summary>
        /// Uses the same JSON filter encoding as HistoryQuery. The using block disposes the buffer
        /// even when the exception is thrown.
        /// </summary>
        public void HistoryDelete(FileProtectionScanEntryFilter scanEntryFilter)
        {
            using (var filter = new Utf8String(Json.Serialize(scanEntryFilter)))
            {
                Result result = PrineVanH.NgFileProtectionHistoryDelete(filter, filter.Length);
                if (result != Result.Success)
                {
                    throw new NgException($"Could not delete history because {result}", result);
                }
            }
        }

        /// <summary>
        /// Converts both bounds to nanoseconds and asks the native side for hourly counts. The
        /// native side hands back a pointer to an array of FileProtectionHourlyStats and an element
        /// count, which the lambda copies into entries.
        /// </summary>
        public List<FileProtectionHourlyStats> StatsGetHourlyDetectedCount(DateTime from, DateTime to, ScanStatus scanStatus = ScanStatus.Any)
        {
            var startDate = DateTimeToNanosecondsConverter.ToNanoseconds(from);
            ulong endDate = (ulong)DateTimeToNanosecondsConverter.ToNanoseconds(to);
            var entries = new List<FileProtectionHourlyStats>();
            int entrySize = Marshal.SizeOf<FileProtectionHourlyStats>();

            // The lambda's third parameter is ignored, and IntPtr.Zero is passed as the last
            // argument. The entries list is returned after the native call completes.
            Result result = PrineVanH.NgFileProtectionStatsGetHourlyDetectedCount(
                (ulong)startDate,
                endDate,
                (int)scanStatus,
                (hourlyDataPtr, count, _) =>
                {
                    for (int i = 0; i < (int)count; i++)
                    {
                        // Each struct is copied out at an offset of i * entrySize. For example,
                        // the third entry (i = 2) is read at hourlyDataPtr + 2 * entrySize.
                        entries.Add(Marshal.PtrToStructure<FileProtectionHourlyStats>(IntPtr.Add(hourlyDataPtr, i * entrySize)));
                    }
                },
                IntPtr.Zero);

            if (result != Result.Success)
            {
                throw new NgException($"Could not get hourly detected count from {from:o} to {to:o} because {result}", result);
            }

            // If the callback reports no elements, an empty list is returned.
            return entries;
        }

        /// <summary>
        /// Sets a scanner’s trust level to a specified level.
        /// </summary>
        /// <param name="scanner">The scanner to target for trust configuration. This parameter specifies which scanner’s trust level will be modified.</param>
        /// <param name="trustLevel">The new trust level to set for the scanner. Specifies the level of trust assigned to the scanner.</param>
        public void ScannerTrustLevel(Scanner scanner, ScannerTrustLevel trustLevel)
        {
            // This is the same native call that TrustMl and TrustPdf make for fixed scanners. On
            // failure, the message names the scanner by its enum name.
            Result result = PrineVanH.NgSetScannerTrust(scanner, trustLevel);
            if (result != Result.Success)
            {
                string failedScannerTrust = scanner.ToString();
                throw new NgException($"Failed to set {failedScannerTrust} scanner trust. Error: {result}", result);
            }
        }

        /// <summary>
        /// Sets the trust level for the ML (Machine Learning) Scanner.
        /// This method updates the trust level in the underlying scanning component.
        /// If the operation fails, it throws an NgException with detailed error information.
        /// </summary>
        public ScannerTrustLevel TrustMl
        {
            // There is no getter, so the current trust level cannot be read back through this
            // property.
            set
            {
                Result result = PrineVanH.NgSetScannerTrust(Scanner.Ml, value);
                if (result != Result.Success)
                {
                    throw new NgException($"Failed to set {value} ML Scanner trust. Error: {result}", result);
                }
            }
        }

        /// <summary>
        /// Sets the trust level of the PDF Scanner.
        /// </summary>
        /// <remarks>
        /// This operation interacts with the underlying scanner implementation to apply
        /// the trust level. If the operation fails, an <see cref="NgException"/> is thrown
        /// with appropriate details about the failure.
        /// </remarks>
        public ScannerTrustLevel TrustPdf
        {
            // Identical to TrustMl except that the target is Scanner.Pdf.
            set
            {
                Result result = PrineVanH.NgSetScannerTrust(Scanner.Pdf, value);
                if (result != Result.Success)
                {
                    throw new NgException($"Failed to set {value} PDF Scanner trust. Error: {result}", result);
                }
            }
        }
    }
}
