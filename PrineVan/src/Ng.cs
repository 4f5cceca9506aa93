namespace PrineVan
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text.Json;
    using System.ComponentModel;

    /// <summary>
    /// The Action enumeration represents the possible actions that can be taken for a file following a scan.
    /// </summary>
    public enum Action
    {
        /// <summary>
        /// No action is taken on any files.
        /// </summary>
        DoNothing = 0,

        /// <summary>
        /// If a file is categorized as Unsupported, Error, or Malware, it will be deleted. Cannot be used in conjunction with ACTION_QUARANTINE.
        /// </summary>
        Delete = 1,

        /// <summary>
        /// If a file is categorized as Unsupported, Error, or Malware, it will be quarantined. Cannot be used in conjunction with ACTION_DELETE.
        /// </summary>
        Quarantine = 2
    }

    /// <summary>
    /// Enumeration for different scan statuses.
    /// </summary>
    public enum ScanStatus
    {
        /// <summary>
        /// Any and Cancelled are the only negative values, so they compare below every actual scan
        /// outcome.
        /// </summary>
        Any = -2,         /// <summary>Scan status: Invalid / Any</summary>
        Cancelled = -1,   /// <summary>Scan status: Cancelled</summary>
        /// <summary>
        /// Clean is 0, so default(ScanStatus) and any uninitialized status field read as Clean, not
        /// Unknown.
        /// </summary>
        Clean = 0,        /// <summary>Scan status: Clean</summary>
        Unknown = 1,      /// <summary>Scan status: Unknown</summary>
        Error = 2,        /// <summary>Scan status: Error</summary>
        Malware = 3,      /// <summary>Scan status: Malware</summary>
        Unsupported = 4,  /// <summary>Scan status: Unsupported</summary>
        DoubleExtension = 5 /// <summary>Scan status: DoubleExtension</summary>
    }

    /// <summary>
    /// Enumeration for different start actions.
    /// </summary>
    public enum ScanStartAction
    {
        /// <summary>No action is taken when a file is opened.</summary>
        DoNothing = 0,
        /// <summary>When a file is about to be opened, scan it first. Potential issue: The application opens all/multiple resources for it to work.</summary>
        Scan = 1
    }

    /// <summary>
    /// Enumeration for different scanner types.
    /// </summary>
    public enum Scanner
    {
        /// <summary>
        /// No explicit values are given, so Hash is 0, Ml is 1 and Pdf is 2. Inserting or
        /// reordering members shifts every later value.
        /// </summary>
        Hash, /// <summary>Hash-based scanner.</summary>
        Ml,   /// <summary>Machine Learning scanner.</summary>
        Pdf   /// <summary>PDF-specific scanner.</summary>
    }

    /// <summary>
    /// Enumeration for different scanner trust levels.
    /// </summary>
    public enum ScannerTrustLevel
    {
        /// <summary>
        /// DontTrust is 0, so it is the default for an unset trust level.
        /// </summary>
        DontTrust = 0,                     /// <summary>Don't trust remote scanners.</summary>
        TrustMaliciousResult = 1,          /// <summary>Trust remote scanners only for malicious results.</summary>
        TrustCleanResult = 2,              /// <summary>Trust remote scanners only for clean results.</summary>
        /// <summary>
        /// 3 equals 1 | 2, so this level carries the bits of both single-result levels. For
        /// example, (level &amp; TrustMaliciousResult) != 0 holds for both 1 and 3.
        /// </summary>
        TrustCleanAndMaliciousResult = 3   /// <summary>Trust remote scanners for both clean and malicious results.</summary>
    }

    /// <summary>
    /// Represents the log level severity.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Debug log level.
        /// </summary>
        Debug = 0,

        /// <summary>
        /// Information log level.
        /// </summary>
        Information = 1,

        /// <summary>
        /// Warning log level.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Error log level.
        /// </summary>
        Error = 3
    }

    /// <summary>
    /// Enumeration for different WebProtection category ids.
    /// </summary>
    public enum WebProtectionCategoryId : uint
    {
        /// <summary>
        /// Backed by uint, the same width as NgManglerCategoryDetectedCount.CategoryId, so casting
        /// between them loses nothing. No member is 0, so default(WebProtectionCategoryId) is not a
        /// named category.
        /// </summary>
        Malware = 1,
        Adblock = 2,
        Tracking = 3,
        URLStripping = 4,
        Cookies = 5,
        CookieLeakDetection = 6,
        JanglerTLSAlert = 7,
        JanglerPreemptiveScan = 8,
        JanglerScamDetection = 9,
        JanglerCryptoAddressScamDetection = 10,
        JanglerEmailScanner = 11,
        QoSEvents = 12,
        ContentServer = 13,
        UserNarrowAllow = 14,
        UserWideAllow = 15,
        JanglerLoader = 16,
        ChainedWhitelistTracking = 17,
    }

    /// <summary>
    /// Sequential layout: field order and types must match the native struct exactly. Each string
    /// arrives as a pointer with a separate length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LogFieldC
    {
        public IntPtr NamePtr;   // Pointer to the field name (C string)
        /// <summary>
        /// ulong is 8 bytes in both 32- and 64-bit processes, while the IntPtr fields follow
        /// process bitness.
        /// </summary>
        public ulong NameLen;    // Length of the field name
        public IntPtr ValuePtr;  // Pointer to the field value (C string)
        public ulong ValueLen;   // Length of the field value
    }

    /// <summary>
    /// Represents file quarantine related states.
    /// </summary>
    [Flags]
    public enum QuarantinedFileState : uint
    {
        /// <summary>
        /// The file has been quarantined successfully and is valid.
        /// </summary>
        Valid = 0,

        /// <summary>
        /// The file is corrupted and cannot be restored from quarantine.
        /// </summary>
        Corrupted = 1 << 0,
    }

    /// <summary>
    /// Sequential layout: field order and types must match the native struct. Strings come as
    /// pointer-and-size pairs, so each pointer must be read together with its own size field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FileInfoPtr
    {
        public IntPtr UuidPtr;        // Pointer to the uuid (C string)
        public ulong UuidSize;        // Size of the uuid
        public IntPtr FileNamePtr;    // Pointer to the file name (C string)
        public ulong FileNameSize;    // Size of the file name
        public IntPtr WhereFromPtr;   // Pointer to the origin URL (C string)
        public ulong WhereFromSize;   // Size of the origin URL
        public ulong DetectionTime;      // Detection time
    }

    /// <summary>
    /// Represents the detected count for a category.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NgManglerCategoryDetectedCount
    {
        /// <summary>
        /// Category ID.
        /// </summary>
        public uint CategoryId;

        /// <summary>
        /// Count of detected threats.
        /// </summary>
        public uint Count;
    }

    /// <summary>
    /// The managed array makes this struct non-blittable. NgManglerHourlyStatsDataPtr holds the
    /// same timestamp with the categories as a raw pointer plus size. Categories is nullable, so
    /// readers must handle null as well as an empty array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NgManglerHourlyStatsData
    {
        /// <summary>
        /// UNIX timestamp in UTC.
        /// </summary>
        public long UnixTimestampUtc;

        /// <summary>
        /// Array of malware stats data.
        /// </summary>
        public NgManglerCategoryDetectedCount[]? Categories;
    }

    /// <summary>
    /// This is the blittable counterpart of NgManglerHourlyStatsData. Each
    /// NgManglerCategoryDetectedCount element is two uints, 8 bytes with no padding, so three
    /// categories span 24 bytes from Categories. CategoriesSize is pointer-sized: 4 or 8 bytes
    /// depending on process bitness.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NgManglerHourlyStatsDataPtr
    {
        /// <summary>
        /// UNIX timestamp in UTC.
        /// </summary>
        public long UnixTimestampUtc;

        /// <summary>
        /// Array of malware stats data.
        /// </summary>
        public IntPtr Categories;

        /// <summary>
        /// Size of the array of malware stats data.
        /// </summary>
        public UIntPtr CategoriesSize;
    }

    /// <summary>
    /// Seven pointer-sized fields in fixed order take 28 bytes in a 32-bit process and 56 in a
    /// 64-bit one. Reordering or inserting a field shifts every later pointer against the native
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VersionPtr
    {
        public IntPtr PrineVanPtr;    // Pointer to the PrineVan version
        public IntPtr ScanLibraryPtr;     // Pointer to the ScanLibrary version
        public IntPtr ManglerLibraryPtr;  // Pointer to the ManglerLibrary version
        public IntPtr NshieldProxyPtr;    // Pointer to the NshieldProxy version
        public IntPtr MshieldDriverPtr;   // Pointer to the MshieldDriver version
        public IntPtr SentinelLibraryPtr; // Pointer to the SentinelLibrary version
        public IntPtr StickLibraryPtr;    // Pointer to the StickLibrary version
    }

    /// <summary>
    /// Represents the result of a common function call.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Operation was successful.
        /// </summary>
        [Description("Operation was successful.")]
        Success         = 0,

        /// <summary>
        /// General failure.
        /// </summary>
        [Description("General failure.")]
        Fail            = 1,

        /// <summary>
        /// PrineVan already exists. Use \refitem NgDestroy to destroy.
        /// </summary>
        [Description("PrineVan already exists. Use \refitem NgDestroy to destroy.")]
        AlreadyExists   = 2,

        /// <summary>
        /// PrineVan doesn't exist. Use \refitem NgCreate to create.
        /// </summary>
        [Description("PrineVan doesn't exist. Use \refitem NgCreate to create.")]
        NotInitialized  = 3,

        /// <summary>
        /// File protection is disabled. Use \refitem NgEnableFileProtection to enable.
        /// </summary>
        [Description("File protection is disabled. Use \refitem NgEnableFileProtection to enable.")]
        FileProtectionDisabled = 4,

        /// <summary>
        /// Incompatible operating system.
        /// </summary>
        [Description("Incompatible operating system.")]
        IncompatibleOs = 5,

        /// <summary>
        /// File protection is stopped. Use \refitem NgStartFileProtection to start.
        /// </summary>
        [Description("File protection is stopped. Use \refitem NgStartFileProtection to start.")]
        FileProtectionStopped = 6,

        /// <summary>
        /// Invalid parameters were provided.
        /// </summary>
        [Description("Invalid parameters were provided.")]
        BadParameters = 7,

        /// <summary>
        /// File already exists.
        /// </summary>
        [Description("File already exists.")]
        FileAlreadyExists = 8,

        /// <summary>
        /// File does not exist.
        /// </summary>
        [Description("File does not exist.")]
        FileDoesNotExist = 9,

        /// <summary>
        /// Folder already exists.
        /// </summary>
        [Description("Folder already exists.")]
        FolderAlreadyExists = 10,

        /// <summary>
        /// Folder does not exist.
        /// </summary>
        [Description("Folder does not exist.")]
        FolderDoesNotExist = 11,

        /// <summary>
        /// File protection is already enabled. Use \refitem NgDisableFileProtection to disable.
        /// </summary>
        [Description("File protection is already enabled. Use \refitem NgDisableFileProtection to disable.")]
        FileProtectionAlreadyEnabled = 12,

        /// <summary>
        /// File protection is already started. Use \refitem NgStopFileProtection to stop.
        /// </summary>
        [Description("File protection is already started. Use \refitem NgStopFileProtection to stop.")]
        FileProtectionAlreadyStarted = 13,

        /// <summary>
        /// File protection configuration error.
        /// </summary>
        [Description("File protection configuration error.")]
        FileProtectionConfigError = 14,

        /// <summary>
        /// A callback is currently active. This error is returned when an API function is called from within a callback, which is not allowed.
        /// </summary>
        [Description("A callback is currently active. This error is returned when an API function is called from within a callback, which is not allowed.")]
        ForbiddenInCallback = 50,

        /// <summary>
        /// PrineVan moose tracker init failed
        /// </summary>
        [Description("PrineVan moose tracker init failed")]
        MooseTrackerInitFailed = 51,

        /// <summary>
        /// Failed to initialize the database.
        /// </summary>
        [Description("Failed to initialize the database.")]
        DatabaseInitFailed = 100,

        /// <summary>
        /// Failed to prepare the database statement.
        /// </summary>
        [Description("Failed to prepare the database statement.")]
        DatabasePrepareFailed = 101,

        /// <summary>
        /// Failed to bind the database parameters.
        /// </summary>
        [Description("Failed to bind the database parameters.")]
        DatabaseBindFailed = 102,

        /// <summary>
        /// Failed to execute the database statement.
        /// </summary>
        [Description("Failed to execute the database statement.")]
        DatabaseExecuteFailed = 103,

        /// <summary>
        /// Database is not initialized.
        /// </summary>
        [Description("Database is not initialized.")]
        DatabaseNotInitialized = 104,

        /// <summary>
        /// Driver SYS file not found.
        /// </summary>
        [Description("Driver SYS file not found.")]
        DriverSysFileNotFound = 200,

        /// <summary>
        /// Failed to initialize the driver.
        /// </summary>
        [Description("Failed to initialize the driver.")]
        DriverInitFailed = 201,

        /// <summary>
        /// Failed to deinitialize the driver.
        /// </summary>
        [Description("Failed to deinitialize the driver.")]
        DriverDenitFailed = 202,

        /// <summary>
        /// Driver is not running.
        /// </summary>
        [Description("Driver is not running.")]
        DriverNotRunning = 203,

        /// <summary>
        /// Driver is not installed.
        /// </summary>
        [Description("Driver is not installed.")]
        DriverNotInstalled = 204,

        /// <summary>
        /// Failed to open Service Control Manager.
        /// </summary>
        [Description("Failed to open Service Control Manager.")]
        DriverOpenSCManagerFailed = 205,

        /// <summary>
        /// Failed to open the service.
        /// </summary>
        [Description("Failed to open the service.")]
        DriverOpenServiceFailed = 206,

        /// <summary>
        /// Failed to start the service.
        /// </summary>
        [Description("Failed to start the service.")]
        DriverStartServiceFailed = 207,

        /// <summary>
        /// Failed to stop the service.
        /// </summary>
        [Description("Failed to stop the service.")]
        DriverStopServiceFailed = 208,

        /// <summary>
        /// Failed to delete the service.
        /// </summary>
        [Description("Failed to delete the service.")]
        DriverDeleteServiceFailed = 209,

        /// <summary>
        /// Failed to set registry.
        /// </summary>
        [Description("Failed to set registry.")]
        DriverSetRegistryFailed = 210,

        /// <summary>
        /// Failed to delete the service. Reboot required.
        /// </summary>
        [Description("Failed to delete the service. Reboot required.")]
        DriverDeleteServiceFailedRebootRequired = 211,

        /// <summary>
        /// Failed to initialize the scanner.
        /// </summary>
        [Description("Failed to initialize the scanner.")]
        ScannerInitFailed = 300,

        /// <summary>
        /// Scanner is not initialized.
        /// </summary>
        [Description("Scanner is not initialized.")]
        ScannerNotInitialized = 301,

        /// <summary>
        /// Scanner is already initialized.
        /// </summary>
        [Description("Scanner is already initialized.")]
        ScannerAlreadyInitialized = 302,

        /// <summary>
        /// Scanner is in token callback state. No valid token present.
        /// </summary>
        [Description("Scanner is in token callback state. No valid token present.")]
        ScannerTokenCallbackState = 303,

        /// <summary>
        /// Failed to create quarantine folder.
        /// </summary>
        [Description("Failed to create quarantine folder.")]
        QuarantineCanNotCreateFolder = 304,

        /// <summary>
        /// Failed to get quarantined files from indexer.
        /// </summary>
        [Description("Failed to get quarantined files from indexer.")]
        QuarantineListFetchFailed = 305,

        /// <summary>
        /// Failed to unquarantine file.
        /// </summary>
        [Description("Failed to unquarantine file.")]
        UnquarantineFileFailed = 306,

        /// <summary>
        /// Failed to unquarantine file due to integrity check failure.
        /// </summary>
        [Description("Failed to unquarantine file due to integrity check failure.")]
        UnquarantineFailedCorruptedFile = 307,

        /// <summary>
        /// Failed to unquarantine file due to missing data in indexer.
        /// </summary>
        [Description("Failed to unquarantine file due to missing data in indexer.")]
        UnquarantineFailedCorruptedIndex = 308,

        /// <summary>
        /// Failed to unquarantine file due to symlink.
        /// </summary>
        [Description("Failed to unquarantine file due to symlink.")]
        UnquarantineSymlinkNotSupported = 309,

        /// <summary>
        /// Failed to initialize the indexer.
        /// </summary>
        [Description("Failed to initialize the indexer.")]
        IndexerInitFailed = 310,

        /// <summary>
        /// Failed to delete the file.
        /// </summary>
        [Description("Failed to delete the file.")]
        CannotDeleteFile = 311,

        /// <summary>
        /// Failed to subscribe to Endpoint Security events.
        /// </summary>
        [Description("Failed to subscribe to Endpoint Security events.")]
        ESSubscribeFailed = 312,

        /// <summary>
        /// Full disk access is needed for Endpoint Security.
        /// </summary>
        [Description("Full disk access is needed for Endpoint Security.")]
        ESFullDiskAccessNeeded = 313,

        /// <summary>
        /// Failed to quarantine file.
        /// </summary>
        [Description("Failed to quarantine file.")]
        QuarantineFileFailed = 314,

        /// <summary>
        /// File was quarantined in-place due to insufficient space in quarantine folder.
        /// </summary>
        [Description("File was quarantined in-place due to insufficient space in quarantine folder.")]
        QuarantineInPlace = 315,

        /// <summary>
        /// Failed to download the unsupported browser list.
        /// </summary>
        [Description("Failed to download the unsupported browser list.")]
        BrowserListDownloadFailed = 400,

        /// <summary>
        /// Failed to detect and collect installed browsers.
        /// </summary>
        [Description("Failed to detect and collect installed browsers.")]
        BrowserListDetectionFailed = 401
    }
}
