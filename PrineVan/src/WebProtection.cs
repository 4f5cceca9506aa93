/*
 * Wraps native web-protection calls so that every failure surfaces as an NgException. Lifecycle
 * calls return only a Result, which is checked directly. Configuration and statistics calls also
 * hand back a pointer to a UTF-8 JSON reply. That reply is parsed into a ManglerResult<T>, its
 * embedded error is checked, and the native buffer is released in a finally block. Hourly
 * statistics come through a callback that copies native struct arrays into managed objects. The
 * browser list is a bare JSON list released with NgFreeString instead of NgManglerFree.
 */
using System;
using System.Collections.Generic;

namespace PrineVan
{
    public class WebProtection
    {
        private readonly string _driverName;

        public WebProtection(string driverName)
        {
            _driverName = driverName;
        }

        /// <summary>
        /// Disable, InstallDriver, UninstallDriver, StartDriver, StopDriver and Start all follow
        /// one pattern: they call the native function once and throw when the Result is anything
        /// but Success. The thrown exception carries the raw Result in its message and as its code.
        /// </summary>
        public void Disable()
        {
            var reason = PrineVanH.NgDisableWebProtection();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not disable web protection {reason}", reason);
            }
        }

        public void InstallDriver(string sysFilePath)
        {
            var reason = PrineVanH.NgWebProtectionDriverInstall();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not install driver {reason}", reason);
            }
        }

        public void UninstallDriver()
        {
            var reason = PrineVanH.NgWebProtectionDriverUninstall();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not uninstall driver {reason}", reason);
            }
        }

        public void StartDriver()
        {
            var reason = PrineVanH.NgWebProtectionDriverStart();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not start driver {reason}", reason);
            }
        }

        public void StopDriver()
        {
            var reason = PrineVanH.NgWebProtectionDriverStop();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not stop driver {reason}", reason);
            }
        }

        public void Start()
        {
            var reason = PrineVanH.NgWebProtectionStart();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not start web protection {reason}", reason);
            }
        }

        /// <summary>
        /// A non-Success result throws here too, but the Result appears only in the message text.
        /// </summary>
        public void Stop()
        {
            var reason = PrineVanH.NgWebProtectionStop();
            if (reason != Result.Success)
            {
                throw new NgException($"Could not stop web protection {reason}");
            }
        }

        /// <summary>
        /// First check for every pointer-returning call, made before the pointer is read. Unlike
        /// the lifecycle methods, the message uses the Result's description in the form "{err}
        /// because: {description}".
        /// </summary>
        private static void ThrowOnNgError(Result reason, string err)
        {
            if (reason != Result.Success)
            {
                throw new NgException($"{err} because: {reason.GetDescription()}", reason);
            }
        }

        /// <summary>
        /// A null error means the call succeeded. An error whose Message is null or empty also
        /// passes, whatever its Code, so {"code":5,"message":""} does not throw.
        /// </summary>
        private static void ThrowOnManglerError(ManglerError? err)
        {
            if (err == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(err.Message))
            {
                throw new NgException($"Mangler error: {err.Message} with code: {err.Code}");
            }
        }

        /// <summary>
        /// Zero means success. Any other value throws with the message and the code appended, e.g.
        /// 7 gives "...: error code 7".
        /// </summary>
        private static void ThrowOnManglerErrorCode(uint errorCode, string message)
        {
            if (errorCode != 0)
            {
                throw new NgException($"{message}: error code {errorCode}");
            }
        }

        /// <summary>
        /// Reads the UTF-8 reply at ptr, using an empty string when GetUtf8String yields null. The
        /// reply is deserialized as a ManglerResult&lt;T&gt; envelope, its error is checked, and
        /// Data is returned. The finally releases the buffer even when parsing or the error check
        /// throws. If the release itself fails, its exception replaces any exception from the try
        /// block.
        /// </summary>
        private static T GetManglerDataAndFreeMemory<T>(IntPtr ptr)
        {
            try
            {
                var result = Json.Deserialize<ManglerResult<T>>(ptr.GetUtf8String() ?? string.Empty);
                ThrowOnManglerError(result.Error);
                return result.Data;
            }
            finally
            {
                // A zero pointer means there is no buffer to release, so NgManglerFree is not
                // called.
                if (ptr != IntPtr.Zero)
                {
                    ThrowOnNgError(PrineVanH.NgManglerFree(ptr), "Could not free mangler memory");
                }
            }
        }

        /// <summary>
        /// Parsing into JsonElement accepts any shape of data and discards it, so only the error
        /// check and the release matter here.
        /// </summary>
        private static void ThrowOnManglerErrorAndFreeMemory(IntPtr ptr)
        {
            GetManglerDataAndFreeMemory<System.Text.Json.JsonElement>(ptr);
        }

        /// <summary>
        /// The Result is checked first. Only when it is Success is the returned buffer parsed for
        /// an embedded error and released. Every setter and stats call below keeps this order.
        /// </summary>
        public void SetFeatureConfig(string features)
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionSetFeatureConfig(features, out var ptr), "Could not set feature config");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void SetLang(string language)
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionSetLang(language, out var ptr), "Could not set lang");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void EnableErrorLogging()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionEnableErrorLogging(out var ptr), "Could not enable error logging");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void DisableErrorLogging()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionDisableErrorLogging(out var ptr), "Could not disable error logging");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void EnableExtendedErrorLogging()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionEnableExtendedErrorLogging(out var ptr), "Could not enable extended error logging");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void DisableExtendedErrorLogging()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionDisableExtendedErrorLogging(out var ptr), "Could not disable extended error logging");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        /// <summary>
        /// The reply's data field is deserialized straight into the category array.
        /// </summary>
        public WebCategory[] CategoriesGet()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionCategoriesGet(out var ptr), "Could not get categories");
            return GetManglerDataAndFreeMemory<WebCategory[]>(ptr);
        }

        public void CategoriesSetEnable(uint categoryId, bool enabled)
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionCategoriesSetEnable(out var ptr, categoryId, enabled), $"Could not toggle category {categoryId}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void CategoriesSetEnableMultiple(uint[] categoryIds, bool enable)
        {
            // The ids go to native code as an array plus its length, not as JSON text as in the
            // user-filter and stats calls. For ids {3, 7} the failure text ends "Could not toggle
            // categories: 3, 7".
            ThrowOnNgError(PrineVanH.NgWebProtectionCategoriesSetEnableMultiple(out var ptr, categoryIds, categoryIds.Length, enable), $"Could not toggle categories: {string.Join(", ", categoryIds)}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void UserFilterClear()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionUserFilterClear(out var ptr), "Could not clear user filter");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void UserFilterClearOne(uint refererId)
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionUserFilterClearOne(out var ptr, refererId), $"Could not clear user filter for referer {refererId}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void UserFilterClearCategoriesForOne(uint refererId, uint[] categoryIds)
        {
            // Category ids are serialized to JSON text before the call. The readable comma-joined
            // list is used only in the error message.
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionUserFilterClearCategoriesForOne(out var ptr, refererId, categoryIdsJSON), $"Could not clear user filter for referer {refererId} and categories {string.Join(", ", categoryIds)}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void UserFilterSetMultipleCategoriesForReferrer(uint refererId, uint[] categoryIds, bool enable)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionUserFilterSetMultipleCategoriesForReferrer(out var ptr, refererId, categoryIdsJSON, enable), $"Could not set user filter for referer {refererId} and categories {string.Join(", ", categoryIds)}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void UserFilterSetMultipleCategoriesForUrl(uint refererId, uint urlId, uint[] categoryIds, bool enable)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionUserFilterSetMultipleCategoriesForUrl(out var ptr, refererId, urlId, categoryIdsJSON, enable), $"Could not set user filter for URL ID {urlId}, referer {refererId} and categories {string.Join(", ", categoryIds)}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }
    
        public void StatsClear()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsClear(out var ptr), "Could not clear stats");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void StatsClearBlockedAttemptsByCategories(uint[] categoryIds)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsClearBlockedAttemptsByCategories(out var ptr, categoryIdsJSON), "Could not clear blocked attempts stats for categories " + string.Join(", ", categoryIds));
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void StatsClearCategoriesForOne(uint refererId, uint[] categoryIds)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsClearCategoriesForOne(out var ptr, refererId, categoryIdsJSON), $"Could not clear stats for referer {refererId} and categories {string.Join(", ", categoryIds)}");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        /// <summary>
        /// days is passed unchanged and echoed in the error message, e.g. "older than 30 days".
        /// </summary>
        public void StatsClearTtl(uint days)
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsClearTtl(out var ptr, days), $"Could not clear stats older than {days} days");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void StatsEnableAnalytics()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsEnableAnalytics(out var ptr), "Could not enable analytics");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        public void StatsDisableAnalytics()
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsDisableAnalytics(out var ptr), "Could not disable analytics");
            ThrowOnManglerErrorAndFreeMemory(ptr);
        }

        /// <summary>
        /// The category ids go in as JSON, and the reply's data is read as a
        /// StatsDetectedAndAllowed.
        /// </summary>
        public StatsDetectedAndAllowed StatsGetCounters(uint[] categoryIds)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsGetCounters(out var ptr, categoryIdsJSON), "Could not get counters for categories " + string.Join(", ", categoryIds));
            return GetManglerDataAndFreeMemory<StatsDetectedAndAllowed>(ptr);
        }

        /// <summary>
        /// The reply's data is deserialized as a plain int.
        /// </summary>
        public int StatsGetDetectedCount(uint[] categoryIds, uint days)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsGetDetectedCount(out var ptr, categoryIdsJSON, days), $"Could not get detected count for categories {string.Join(", ", categoryIds)} and {days} days");
            return GetManglerDataAndFreeMemory<int>(ptr);
        }

        public RefererStatsData StatsGetReferer(uint refererId)
        {
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsGetReferer(out var ptr, refererId), $"Could not get stats for referer {refererId}");
            return GetManglerDataAndFreeMemory<RefererStatsData>(ptr);
        }

        public RefererUpdateInfo[] StatsGetReferersList(uint[] categoryIds)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsGetReferersList(out var ptr, categoryIdsJSON), "Could not get referers list stats for categories " + string.Join(", ", categoryIds));
            return GetManglerDataAndFreeMemory<RefererUpdateInfo[]>(ptr);
        }

        /// <summary>
        /// The reply's data is deserialized as a bool.
        /// </summary>
        public bool StatsHaveChanges(uint[] categoryIds)
        {
            var categoryIdsJSON = Json.Serialize(categoryIds);
            ThrowOnNgError(PrineVanH.NgWebProtectionStatsHaveChanges(out var ptr, categoryIdsJSON), "Could not check if stats have changes for categories " + string.Join(", ", categoryIds));
            return GetManglerDataAndFreeMemory<bool>(ptr);
        }

        /// <summary>
        /// The native call invokes the lambda with a pointer to a contiguous array of hourly
        /// structs and an element count. The third callback argument is ignored, and IntPtr.Zero is
        /// passed as the context. All data is copied into managed objects inside the callback, so
        /// the returned list holds no native pointers.
        /// </summary>
        public List<NgManglerHourlyStatsData> StatsGetHourlyDetectedCount(long fromUnixTimestampUtc, long toUnixTimestampUtc)
        {
            var entries = new List<NgManglerHourlyStatsData>();

            // These marshaled sizes are the strides used to step through native memory. If
            // dataSize were 24, element i = 2 would be read at base + 48.
            int dataSize = System.Runtime.InteropServices.Marshal.SizeOf<NgManglerHourlyStatsDataPtr>();
            int catSize = System.Runtime.InteropServices.Marshal.SizeOf<NgManglerCategoryDetectedCount>();

            ThrowOnNgError(PrineVanH.NgWebProtectionStatsGetHourlyDetectedCount(fromUnixTimestampUtc, toUnixTimestampUtc, (hourlyDataPtr, count, _) =>
            {
                // A count of zero adds no entries, which leaves the list empty.
                int numElements = (int)count;
                for (int i = 0; i < numElements; i++)
                {
                    var dataStruct = System.Runtime.InteropServices.Marshal.PtrToStructure<NgManglerHourlyStatsDataPtr>(
                        new IntPtr(hourlyDataPtr.ToInt64() + (i * dataSize))
                    );

                    // Each hourly struct points to its own category array of CategoriesSize
                    // elements, read with the same stride arithmetic using catSize.
                    int catElements = (int)dataStruct.CategoriesSize;
                    var catArray = new NgManglerCategoryDetectedCount[catElements];
                    for (int j = 0; j < catElements; j++)
                    {
                        catArray[j] = System.Runtime.InteropServices.Marshal.PtrToStructure<NgManglerCategoryDetectedCount>(
                            new IntPtr(dataStruct.Categories.ToInt64() + (j * catSize))
                        );
                    }

                    var entry = new NgManglerHourlyStatsData
                    {
                        UnixTimestampUtc = dataStruct.UnixTimestampUtc,
                        Categories = catArray
                    };
                    entries.Add(entry);
                }
            }, IntPtr.Zero, out var errorCode), $"Could not get hourly detected count from {fromUnixTimestampUtc} to {toUnixTimestampUtc}");

            // The out error code is checked only after the Result has passed. Both must signal
            // success, and if this check throws, the entries already collected are dropped.
            ThrowOnManglerErrorCode(errorCode, $"Mangler error while getting hourly detected count from {fromUnixTimestampUtc} to {toUnixTimestampUtc}");

            return entries;
        }

        /// <summary>
        /// The reply is a bare JSON list of browsers with no ManglerResult envelope, so no embedded
        /// error is checked. The string is released with NgFreeString in the finally block, even
        /// when deserialization throws.
        /// </summary>
        public List<Browser> GetBrowserList()
        {
            ThrowOnNgError(PrineVanH.NgGetBrowserList(out var ptr), "Could not get browser list");
            try
            {
                return Json.Deserialize<List<Browser>>(ptr.GetUtf8String() ?? string.Empty);
            }
            finally
            {
                PrineVanH.NgFreeString(ptr);
            }
        }
    }
}
