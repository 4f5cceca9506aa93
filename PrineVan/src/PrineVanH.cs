/*
 * Declares the engine's C entry points as P/Invoke methods bound to one library name, along with
 * the delegate types the engine calls back through. The resolver in PrineVan maps that name to a
 * file. Most calls return a Result; the history query and the quarantine list return a pointer
 * instead. The web protection calls return a Result and hand a reply pointer back through an out
 * parameter. Strings go either as LPUTF8Str, which the marshaller converts for the call, or as a
 * Utf8String handle followed by its byte length. A delegate registered here has to stay reachable
 * for as long as the engine may call it.
 */
using System;
using System.Runtime.InteropServices;

namespace PrineVan
{
    /// <summary>
    /// Declarations of the native engine's entry points. Strings go as UTF-8; every JSON reply is
    /// UTF-8 text the engine allocates and the caller frees.
    /// </summary>
    internal static class PrineVanH
    {
        /// <summary>
        /// The resolver compares requested names with this constant and builds the platform file
        /// name from it.
        /// </summary>
        internal const string LibraryName = "PrineVan";

        /// <summary>
        /// in passes the struct by read-only reference; ref byte lets the handler write a value the
        /// engine can read once the handler returns.
        /// </summary>
        public delegate void OnScanStartEventDelegate(in FileInfoPtr fileInfo, ref byte scanStartAction);
        /// <summary>
        /// The JSON comes as a pointer plus byte length, not as a string, and action is writable as
        /// in the scan start callback.
        /// </summary>
        public delegate void OnMalwareDetectedEventDelegate(in FileInfoPtr fileInfo, IntPtr json, ulong jsonLength, ref byte action);
        /// <summary>
        /// Carries an engine Result for the deletion instead of JSON.
        /// </summary>
        public delegate void OnMalwareDeletedEventDelegate(in FileInfoPtr fileInfo, Result result);
        public delegate void OnScanEndEventDelegate(in FileInfoPtr fileInfo, IntPtr json, ulong jsonLength);
        public delegate void OnTokenErrorEventDelegate(ulong errorId);
        /// <summary>
        /// Text comes as pointer and length pairs; fields points to fieldsCount structs, which
        /// PrineVan reads as LogFieldC.
        /// </summary>
        public delegate void OnLogEventDelegate(ulong unixTimeStampNs, LogLevel level, IntPtr sourceModule, ulong sourceModuleLength,
            IntPtr message, ulong messageLength, IntPtr fields, ulong fieldsCount);
        /// <summary>
        /// Receives count items starting at data, together with a user pointer.
        /// </summary>
        public delegate void StatsCallback(IntPtr data, ulong count, IntPtr userData);

        /// <summary>
        /// PrineVan calls this in its constructor and throws on any result other than Success.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgCreate([MarshalAs(UnmanagedType.LPUTF8Str)] string writablePath);
        /// <summary>
        /// Called from PrineVan.Dispose, after the log sink has been cleared.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgDestroy();
        [DllImport(LibraryName)] public static extern Result NgSetApiToken([MarshalAs(UnmanagedType.LPUTF8Str)] string token);
        [DllImport(LibraryName)] public static extern Result NgSetApiUrl([MarshalAs(UnmanagedType.LPUTF8Str)] string url);
        /// <summary>
        /// The marshaller hands the engine a function pointer to this delegate; PrineVan holds the
        /// delegate in a field so the pointer stays valid.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgSetOnTokenErrorEvent(OnTokenErrorEventDelegate callback);
        [DllImport(LibraryName)] public static extern Result NgSetOnLogEvent(OnLogEventDelegate callback);

        [DllImport(LibraryName)] public static extern Result NgEnableFileProtection([MarshalAs(UnmanagedType.LPUTF8Str)] string quarantineFolder,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string driverName, [MarshalAs(UnmanagedType.LPUTF8Str)] string driverAltitude);
        [DllImport(LibraryName)] public static extern Result NgDisableFileProtection();
        [DllImport(LibraryName)] public static extern Result NgStartFileProtection();
        [DllImport(LibraryName)] public static extern Result NgStopFileProtection();
        [DllImport(LibraryName)] public static extern Result NgInstallFilesystemDriver();
        [DllImport(LibraryName)] public static extern Result NgUninstallFilesystemDriver();
        [DllImport(LibraryName)] public static extern Result NgSetOnScanStartEvent(OnScanStartEventDelegate callback);
        [DllImport(LibraryName)] public static extern Result NgSetOnMalwareDetectedEvent(OnMalwareDetectedEventDelegate callback);
        [DllImport(LibraryName)] public static extern Result NgSetOnMalwareDeletedEvent(OnMalwareDeletedEventDelegate callback);
        [DllImport(LibraryName)] public static extern Result NgSetOnScanEndEvent(OnScanEndEventDelegate callback);
        /// <summary>
        /// bool parameters use the default P/Invoke marshalling, a 4-byte Win32 BOOL, here and in
        /// the other calls taking bool.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgEnableScanner(Scanner scanner, bool enable);
        [DllImport(LibraryName)] public static extern Result NgSetScannerTrust(Scanner scanner, ScannerTrustLevel trustLevel);
        [DllImport(LibraryName)] public static extern Result NgAllowFileUpload(bool allow);
        /// <summary>
        /// Utf8String is a SafeHandle, so the marshaller passes its native pointer and holds a
        /// reference that keeps it from being freed during the call; the length that follows is its
        /// byte count without the terminator.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgCancelFileScan(Utf8String uuid, ulong uuidLength);
        /// <summary>
        /// Returns the reply pointer itself rather than a Result, so failure has to be read from
        /// the pointer; recordPerPage and pageToken choose the page.
        /// </summary>
        [DllImport(LibraryName)] public static extern IntPtr NgFileProtectionHistoryQuery(Utf8String filter, ulong filterLength, int recordPerPage, int pageToken);
        [DllImport(LibraryName)] public static extern Result NgFileProtectionHistoryDelete(Utf8String filter, ulong filterLength);
        /// <summary>
        /// The range goes as two unsigned 64-bit values and the status as a plain int rather than
        /// the ScanStatus enum.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgFileProtectionStatsGetHourlyDetectedCount(ulong fromNs, ulong toNs, int scanStatus,
            StatsCallback callback, IntPtr userData);
        /// <summary>
        /// Returns a pointer to the reply, not a Result.
        /// </summary>
        [DllImport(LibraryName)] public static extern IntPtr NgListQuarantinedFiles();
        /// <summary>
        /// Here uuid goes as a byte array, passed as a pointer to its first element, unlike the
        /// Utf8String uuid of NgCancelFileScan; the restore folder is a pointer plus its byte
        /// length.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgUnquarantineFile(byte[] uuid, Utf8String restoreFolder, ulong restoreFolderLength, bool overwrite);
        [DllImport(LibraryName)] public static extern Result NgDeleteQuarantinedFile(byte[] uuid);
        [DllImport(LibraryName)] public static extern Result NgDeleteAllQuarantinedFiles();
        /// <summary>
        /// Releases a string pointer the engine handed out.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgFreeString(IntPtr ptr);

        [DllImport(LibraryName)] public static extern Result NgDisableWebProtection();
        [DllImport(LibraryName)] public static extern Result NgWebProtectionDriverInstall();
        [DllImport(LibraryName)] public static extern Result NgWebProtectionDriverUninstall();
        [DllImport(LibraryName)] public static extern Result NgWebProtectionDriverStart();
        [DllImport(LibraryName)] public static extern Result NgWebProtectionDriverStop();
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStart();
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStop();
        [DllImport(LibraryName)] public static extern Result NgManglerFree(IntPtr ptr);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionSetFeatureConfig([MarshalAs(UnmanagedType.LPUTF8Str)] string features, out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionSetLang([MarshalAs(UnmanagedType.LPUTF8Str)] string language, out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionEnableErrorLogging(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionDisableErrorLogging(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionEnableExtendedErrorLogging(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionDisableExtendedErrorLogging(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionCategoriesGet(out IntPtr result);
        /// <summary>
        /// In the web protection calls the out reply pointer comes first and the other arguments
        /// follow it.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgWebProtectionCategoriesSetEnable(out IntPtr result, uint categoryId, bool enabled);
        /// <summary>
        /// The array goes as a pointer to its uint values, and count tells the engine how many of
        /// them to read.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgWebProtectionCategoriesSetEnableMultiple(out IntPtr result, uint[] categoryIds, int count, bool enable);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionUserFilterClear(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionUserFilterClearOne(out IntPtr result, uint refererId);
        /// <summary>
        /// Here category ids go as one UTF-8 string rather than as an array.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgWebProtectionUserFilterClearCategoriesForOne(out IntPtr result, uint refererId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionUserFilterSetMultipleCategoriesForReferrer(out IntPtr result, uint refererId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds, bool enable);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionUserFilterSetMultipleCategoriesForUrl(out IntPtr result, uint refererId, uint urlId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds, bool enable);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsClear(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsClearBlockedAttemptsByCategories(out IntPtr result,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsClearCategoriesForOne(out IntPtr result, uint refererId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsClearTtl(out IntPtr result, uint days);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsEnableAnalytics(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsDisableAnalytics(out IntPtr result);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsGetCounters(out IntPtr result, [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsGetDetectedCount(out IntPtr result,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds, uint days);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsGetReferer(out IntPtr result, uint refererId);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsGetReferersList(out IntPtr result, [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds);
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsHaveChanges(out IntPtr result, [MarshalAs(UnmanagedType.LPUTF8Str)] string categoryIds);
        /// <summary>
        /// Unlike the file protection stats call, the range is two signed 64-bit values, and an
        /// extra error code comes back through errorCode as well as the Result.
        /// </summary>
        [DllImport(LibraryName)] public static extern Result NgWebProtectionStatsGetHourlyDetectedCount(long fromUnixTimestampUtc, long toUnixTimestampUtc,
            StatsCallback callback, IntPtr userData, out uint errorCode);
        [DllImport(LibraryName)] public static extern Result NgGetBrowserList(out IntPtr result);
    }
}
