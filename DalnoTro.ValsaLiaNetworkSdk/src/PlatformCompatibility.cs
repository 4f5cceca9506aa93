using System.Runtime.InteropServices;

namespace DalnoTro.ValsaLiaNetworkSdk;

public static class PlatformCompatibility
{
    /// <summary>
    /// Checks if the current system's processor architecture is supported.
    /// Supported architectures: x64, ARM64.
    /// </summary>
    /// <returns>True if x64 or ARM64 processor architecture detected, otherwise - false.</returns>
    public static bool IsSupportedArchitecture()
    {
        return RuntimeInformation.ProcessArchitecture == Architecture.X64
               || RuntimeInformation.ProcessArchitecture == Architecture.Arm64;
    }

    /// <summary>
    /// Any architecture other than Arm64 falls back to the x64 folder, so check
    /// IsSupportedArchitecture first. The path is relative and uses Windows backslash separators.
    /// </summary>
    public static string GetRuntimeBinaryFolder()
    {
        return RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => "runtimes\\win-x64\\native",
            Architecture.Arm64 => "runtimes\\win-arm64\\native",
            _ => "runtimes\\win-x64\\native",
        };
    }
}
