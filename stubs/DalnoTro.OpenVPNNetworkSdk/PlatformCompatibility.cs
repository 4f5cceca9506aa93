// Stand-in for the maker's DalnoTro.OpenVPNNetworkSdk library: only the members this repository calls.
using System.Runtime.InteropServices;

namespace DalnoTro.OpenVPNNetworkSdk;

/// <summary>
/// The OpenVPN binaries ship per process architecture, each in its own folder.
/// </summary>
public static class PlatformCompatibility
{
    public static bool IsSupportedArchitecture() => TryGetDefaultFolderBasedOnArchitecture(out _);

    public static bool TryGetDefaultFolderBasedOnArchitecture(out string folder)
    {
        folder = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => "x64",
            Architecture.X86 => "x86",
            Architecture.Arm64 => "arm64",
            _ => null
        };
        return folder != null;
    }
}
