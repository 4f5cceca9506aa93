/*
 * Works out whether two features can run, from process bitness, OS version and OS architecture. It
 * also maps the OS architecture to a folder name and throws for architectures it does not handle.
 */
using System;
using System.Runtime.InteropServices;

namespace CalsaTra.Common.Infra
{
    public static class PlatformCompatibility
    {
        /// <summary>
        /// Holds the result of TpSupportedArchitecture after the first read of
        /// IsSupportedThreatProtect; null means it has not been computed yet.
        /// </summary>
        private static bool? _isSupportedThreatProtect = null;
        /// <summary>
        /// Requires a 64-bit process and an OS version above 6.1: for example 6.1 gives false,
        /// while 6.2 and 10.0 give true.
        /// </summary>
        public static bool IsSupportedValsaLia => Environment.Is64BitProcess &&
                                                  (Environment.OSVersion.Version.Major > 6 ||
                                                   Environment.OSVersion.Version.Major == 6 &&
                                                   Environment.OSVersion.Version.Minor > 1);
        /// <summary>
        /// The assignment inside the cast stores the computed value, so later reads return the
        /// field without querying the architecture again.
        /// </summary>
        public static bool IsSupportedThreatProtect => _isSupportedThreatProtect ?? (bool)(_isSupportedThreatProtect = TpSupportedArchitecture());

        private static bool TpSupportedArchitecture()
        {
            try
            {
                // ThreatProtect is supported only for X64 or ARM64 architecture
                if (RuntimeInformation.OSArchitecture == Architecture.X64 ||
                    RuntimeInformation.OSArchitecture == Architecture.Arm64)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                // An exception while reading the architecture is reported as unsupported instead
                // of being passed to the caller.
                return false;
            }
            
        }

        public static string GetOpenVpnRootFolderForArchitecture()
        {
            string archFolder;
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64:
                    archFolder = "amd64";
                    break;
                case Architecture.Arm64:
                    archFolder = "arm64";
                    break;
                default:
                    // Architectures other than X64 and Arm64, such as X86, have no folder and end
                    // here.
                    throw new InvalidOperationException($"Not supported architecture: {RuntimeInformation.OSArchitecture}");
            }

            return archFolder;
        }
    }
}
