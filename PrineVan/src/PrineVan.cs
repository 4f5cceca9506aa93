/*
 * Wraps the native engine's flat API in a disposable object, where each public member calls one
 * PrineVanH entry point. Any Result other than Success becomes an NgException carrying that
 * Result. Callbacks are set through write-only properties, which store the managed handler, keep a
 * delegate for the native side and register it. The log setter also points Logger's sink at the
 * same handler, so errors this library logs reach the host too. A static constructor installs a
 * DllImport resolver before any native call, so the engine can be loaded from the recorded folder.
 * Dispose clears the sink before destroying the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PrineVan
{
    /// <summary>
    /// One native engine per process: the constructor creates it and Dispose destroys it. The
    /// native library is loaded from the folder given to the first instance.
    /// </summary>
    public class PrineVan : IDisposable
    {
        /// <summary>
        /// Static because the static resolver reads it; the ??= in the constructor keeps the first
        /// non-null folder, so later instances cannot change where the library is loaded from.
        /// </summary>
        private static string _nativeLibraryFolder;

        private Action<ulong> _onTokenError;
        private Action<ulong, LogLevel, string, string, List<LogField>> _onLogEvent;

        // Kept in members so the native side never calls a collected delegate.
        private PrineVanH.OnTokenErrorEventDelegate _onTokenErrorDelegate;
        private PrineVanH.OnLogEventDelegate _onLogEventDelegate;

        static PrineVan()
        {
            // A static constructor runs before the type's first use, so the resolver is registered
            // before the instance constructor's NgCreate can load the library.
            NativeLibrary.SetDllImportResolver(typeof(PrineVan).Assembly, ResolveNativeLibrary);
        }

        public PrineVan(string writablePath, string nativeLibraryFolder)
        {
            // Recorded before NgCreate, because a first native call is what makes the runtime ask
            // the resolver for the library.
            _nativeLibraryFolder ??= nativeLibraryFolder;
            Result result = PrineVanH.NgCreate(writablePath);
            if (result != Result.Success)
            {
                throw new NgException($"Could not create PrineVan because {result}", result);
            }
        }

        public Action<ulong> OnTokenError
        {
            set
            {
                _onTokenError = value;
                // The lambda reads _onTokenError when it is invoked, and invoking it while that
                // field is null does nothing.
                _onTokenErrorDelegate = errorId => _onTokenError?.Invoke(errorId);
                Result result = PrineVanH.NgSetOnTokenErrorEvent(_onTokenErrorDelegate);
                if (result != Result.Success)
                {
                    throw new NgException($"Could not set OnTokenError because {result}", result);
                }
            }
        }

        /// <summary>
        /// Receives the engine's log lines and the errors this library logs itself.
        /// </summary>
        public Action<ulong, LogLevel, string, string, List<LogField>> OnLogEvent
        {
            set
            {
                _onLogEvent = value;
                // Logger gets the host's handler directly, so this library's own errors skip the
                // native wrapper below.
                Logger.Sink = value;
                _onLogEventDelegate = OnLogEventWrapper;
                Result result = PrineVanH.NgSetOnLogEvent(_onLogEventDelegate);
                if (result != Result.Success)
                {
                    throw new NgException($"Could not set OnLogEvent because {result}", result);
                }
            }
        }

        private void OnLogEventWrapper(ulong unixTimeStampNs, LogLevel level, IntPtr sourceModule, ulong sourceModuleLength,
            IntPtr message, ulong messageLength, IntPtr fields, ulong fieldsCount)
        {
            try
            {
                var metaData = new List<LogField>();
                // The fields are LogFieldC structs laid out back to back, so element i starts at
                // fields plus i times the struct size; a count of zero gives an empty list without
                // reading the pointer.
                for (int i = 0; i < (int)fieldsCount; i++)
                {
                    var field = Marshal.PtrToStructure<LogFieldC>(IntPtr.Add(fields, i * Marshal.SizeOf<LogFieldC>()));
                    // Every string arrives as a pointer plus a byte length and is read with that
                    // length.
                    metaData.Add(new LogField(field.NamePtr.GetUtf8String(field.NameLen), field.ValuePtr.GetUtf8String(field.ValueLen)));
                }

                _onLogEvent?.Invoke(unixTimeStampNs, level, sourceModule.GetUtf8String(sourceModuleLength),
                    message.GetUtf8String(messageLength), metaData);
            }
            catch (Exception)
            {
                // Nothing may unwind into the native caller, and the log itself is what failed.
            }
        }

        public void SetApiToken(string token)
        {
            Result result = PrineVanH.NgSetApiToken(token);
            if (result != Result.Success)
            {
                throw new NgException($"Could not set API token because {result}", result);
            }
        }

        public void SetApiUrl(string url)
        {
            Result result = PrineVanH.NgSetApiUrl(url);
            if (result != Result.Success)
            {
                throw new NgException($"Could not set API URL because {result}", result);
            }
        }

        public FileProtection EnableFileProtection(string quarantineFolder, string driverName, string driverAltitude)
        {
            Result result = PrineVanH.NgEnableFileProtection(quarantineFolder, driverName, driverAltitude);
            if (result != Result.Success)
            {
                throw new NgException($"Could not enable file protection because {result}", result);
            }

            // The FileProtection object is returned only after the engine reports success.
            return new FileProtection();
        }

        public void Dispose()
        {
            // Cleared first, so Logger stops calling the host's handler even when NgDestroy fails
            // and Dispose throws.
            Logger.Sink = null;
            Result result = PrineVanH.NgDestroy();
            if (result != Result.Success)
            {
                throw new NgException($"Could not destroy PrineVan because {result}", result);
            }
        }

        /// <summary>
        /// Returning zero leaves the lookup to the runtime's own probing.
        /// </summary>
        private static IntPtr ResolveNativeLibrary(string name, Assembly assembly, DllImportSearchPath? searchPath)
        {
            // Other libraries, and any lookup before an instance has recorded a folder, are left
            // to the runtime.
            if (_nativeLibraryFolder == null || name != PrineVanH.LibraryName)
            {
                return IntPtr.Zero;
            }

            // Example: for the name PrineVan, Windows gets PrineVan.dll, macOS libPrineVan.dylib
            // and every other system libPrineVan.so.
            string fileName = OperatingSystem.IsWindows() ? $"{name}.dll" : OperatingSystem.IsMacOS() ? $"lib{name}.dylib" : $"lib{name}.so";
            // A file that fails to load also gives zero, so the runtime then probes its usual
            // places.
            return NativeLibrary.TryLoad(Path.Combine(_nativeLibraryFolder, fileName), out var handle) ? handle : IntPtr.Zero;
        }
    }
}
