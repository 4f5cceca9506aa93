/*
 * Loads a native libsodium library once per process. The static constructor runs before the type
 * is first used, picks a build folder from the architecture, and loads the DLL with LoadLibrary.
 * GetArchitecture prefers the runtime's view of the process architecture. It asks
 * GetNativeSystemInfo about the machine only when the process architecture is something other than
 * X64, X86 or Arm64, and Map turns that answer into one of the three builds.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CalsaTra.Common.Infra.Boot.Native
{
    public class NcpLoadNativeFiles : ILoadNativeFiles
    {
        /// <summary>
        /// Runs once per process, before the first use of the type. Loads the libsodium build that
        /// matches the process architecture.
        /// </summary>
        static NcpLoadNativeFiles()
        {
            switch (GetArchitecture())
            {
                case ProcessorArchitecture.win_x64:
                    NativeLoad($@"NordSecurity.Communication.Pipes\libsodium\win-x64\native\libsodium.dll");
                    return;
                case ProcessorArchitecture.win_x86:
                    NativeLoad($@"NordSecurity.Communication.Pipes\libsodium\win-x86\native\libsodium.dll");
                    return;
                case ProcessorArchitecture.win_arm64:
                    NativeLoad($@"NordSecurity.Communication.Pipes\libsodium\win-arm64\native\libsodium.dll");
                    return;
                default:
                    // An exception thrown here surfaces to callers as a
                    // TypeInitializationException, and the type stays unusable for the rest of the
                    // process.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The result is true when LoadLibrary returns a non-zero handle. The static constructor
        /// does not check it. The relative path is resolved by Windows' DLL search rules.
        /// </summary>
        private static bool NativeLoad(string dllPath)
        {
            var handle = NativeMethods.LoadLibrary(dllPath);
            return handle != IntPtr.Zero;
        }

        private static ProcessorArchitecture GetArchitecture()
        {
            // The build must match the process, which can differ from the machine CPU under WOW64 or emulation.
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X64:
                    return ProcessorArchitecture.win_x64;
                case Architecture.X86:
                    return ProcessorArchitecture.win_x86;
                case Architecture.Arm64:
                    return ProcessorArchitecture.win_arm64;
            }

            // Other process architectures fall back to the machine CPU reported by GetNativeSystemInfo.
            NativeMethods.GetNativeSystemInfo(out var result);
            return Map(result);
        }

        /// <summary>
        /// Every machine code maps to one of the three builds. 32-bit ARM goes to the arm64 build.
        /// IA64, unknown and unlisted codes go to x64. For example, PROCESSOR_ARCHITECTURE_INTEL
        /// gives win_x86.
        /// </summary>
        private static ProcessorArchitecture Map(NativeMethods.SYSTEM_INFO result)
        {
            return result.wProcessorArchitecture switch
            {
                NativeMethods.PROCESSOR_ARCHITECTURE_AMD64 => ProcessorArchitecture.win_x64,
                NativeMethods.PROCESSOR_ARCHITECTURE_ARM64 => ProcessorArchitecture.win_arm64,
                NativeMethods.PROCESSOR_ARCHITECTURE_ARM => ProcessorArchitecture.win_arm64,
                NativeMethods.PROCESSOR_ARCHITECTURE_IA64 => ProcessorArchitecture.win_x64,
                NativeMethods.PROCESSOR_ARCHITECTURE_INTEL => ProcessorArchitecture.win_x86,
                NativeMethods.PROCESSOR_ARCHITECTURE_UNKNOWN => ProcessorArchitecture.win_x64,
                _ => ProcessorArchitecture.win_x64
            };
        }

        /// <summary>
        /// These are the only three targets the static constructor's switch loads.
        /// </summary>
        private enum ProcessorArchitecture
        {
            win_x64,
            win_x86,
            win_arm64,
        }
    }
}
