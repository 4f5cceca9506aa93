using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CalsaTra.Service.Infra.OsUsers;

namespace CalsaTra.Service.Infra.SharedNativeMethods
{
    public static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("WTSApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint WTSQuerySessionInformationW(
            IntPtr hServer,
            uint SessionId,
            WtsInfoClass WTSInfoClass,
            out IntPtr ppBuffer,
            out uint BytesReturned);

        [DllImport("WTSApi32.dll", SetLastError = true)]
        internal static extern uint WTSEnumerateSessions(IntPtr hServer, uint reserved, uint version,
            ref IntPtr ppSessionInfo, ref uint pCount);

        [DllImport("WTSApi32.dll")]
        internal static extern void WTSFreeMemory(IntPtr pMemory);

        public static uint GetOsConsoleSessionId()
        {
            return WTSGetActiveConsoleSessionId();
        }

        public static List<LoggedOnSession> GetOsUsersSessions()
        {
            uint count;
            var pSessionInfo = IntPtr.Zero;
            try
            {
                count = 0;
                // The enumeration API requires version 1; pSessionInfo receives one array of count
                // entries.
                ThrowIfFailed(() => WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref pSessionInfo, ref count));
                // Entries lie back to back, so entry i starts at i times the struct size; with
                // 24-byte entries, entry 2 is at offset 48.
                var sessionInfoSize = Marshal.SizeOf(typeof(WtsSessionInfo));
                var sessions = new List<LoggedOnSession>();
                for (var i = 0; i < count; i++)
                {
                    var currentSessionInfo = Marshal.PtrToStructure<WtsSessionInfo>(IntPtr.Add(pSessionInfo, sessionInfoSize * i));
                    // Only the two named states pass; a session in any other state is skipped
                    // before any query.
                    if (currentSessionInfo.State is not (WtsConnectStateClass.WtsActive or WtsConnectStateClass.WtsDisconnected))
                    {
                        continue;
                    }

                    var osUser = QuerySessionInformation(currentSessionInfo.SessionId, WtsInfoClass.WTSUserName);
                    var type = GetProtocolType(currentSessionInfo.SessionId);
                    // GetProtocolType maps ICA and unknown values to Unknown, so only console and
                    // RDP sessions with a user name are kept.
                    if (type is WtsProtocolType.Unknown || string.IsNullOrEmpty(osUser))
                    {
                        continue;
                    }

                    // The domain is queried only for kept sessions; a failed query throws out of
                    // the whole listing, with the enumeration buffer still freed below.
                    var domain = QuerySessionInformation(currentSessionInfo.SessionId, WtsInfoClass.WTSDomainName);
                    sessions.Add(new LoggedOnSession(
                        currentSessionInfo.SessionId,
                        type,
                        domain + "\\" + osUser,
                        currentSessionInfo.State == WtsConnectStateClass.WtsActive));
                }

                return sessions;
            }
            finally
            {
                // The zero check skips freeing when enumeration failed before any buffer was
                // returned.
                if (pSessionInfo != IntPtr.Zero)
                {
                    WTSFreeMemory(pSessionInfo);
                }
            }
        }

        private static string QuerySessionInformation(uint sessionId, WtsInfoClass infoClass)
        {
            var pString = IntPtr.Zero;
            try
            {
                ThrowIfFailed(() => WTSQuerySessionInformationW(IntPtr.Zero, sessionId, infoClass, out pString, out _));
                // The W function returns UTF-16 text, read up to its null terminator.
                return Marshal.PtrToStringUni(pString);
            }
            finally
            {
                if (pString != IntPtr.Zero)
                {
                    WTSFreeMemory(pString);
                }
            }
        }

        /// <summary>
        /// Reads only the first two bytes, sign-extended into an int.
        /// </summary>
        private static int QuerySessionInformationInt16(uint sessionId, WtsInfoClass infoClass)
        {
            var pBuffer = IntPtr.Zero;
            try
            {
                ThrowIfFailed(() => WTSQuerySessionInformationW(IntPtr.Zero, sessionId, infoClass, out pBuffer, out _));
                // For the protocol-type class, the buffer holds a 16-bit integer.
                return Marshal.ReadInt16(pBuffer);
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    WTSFreeMemory(pBuffer);
                }
            }
        }

        private static WtsProtocolType GetProtocolType(uint sessionId)
        {
            var result = QuerySessionInformationInt16(sessionId, WtsInfoClass.WTSClientProtocolType);
            return result switch
            {
                ClientProtocol.Console => WtsProtocolType.Console,
                ClientProtocol.Rdp => WtsProtocolType.Rdp,
                _ => WtsProtocolType.Unknown
            };
        }

        /// <summary>
        /// These WTS calls return zero on failure; the parameterless Win32Exception takes the last
        /// Win32 error, which SetLastError on the imports preserves.
        /// </summary>
        private static void ThrowIfFailed(Func<uint> nativeMethodCall)
        {
            if (nativeMethodCall.Invoke() == 0)
            {
                throw new Win32Exception();
            }
        }

        public enum WtsInfoClass
        {
            WTSUserName = 5,
            WTSDomainName = 7,
            WTSClientProtocolType = 0x10,
        }

        /// <summary>
        /// Values of the WTSClientProtocolType session information.
        /// </summary>
        private static class ClientProtocol
        {
            public const int Console = 0;
            public const int Ica = 1;
            public const int Rdp = 2;
        }

        public enum WtsProtocolType
        {
            Unknown = -1,
            Console = ClientProtocol.Console,
            Ica = ClientProtocol.Ica,
            Rdp = ClientProtocol.Rdp
        }

        /// <summary>
        /// Field order and sizes must match the native session info entry: pWinStationName is never
        /// read, but it keeps State at the right offset and the struct size right for the stride
        /// above.
        /// </summary>
        internal struct WtsSessionInfo
        {
            public uint SessionId;
            public IntPtr pWinStationName;
            public WtsConnectStateClass State;
        }

        internal enum WtsConnectStateClass
        {
            /// <summary>
            /// WtsActive is 0; other native states have no names here and fail the filter in
            /// GetOsUsersSessions.
            /// </summary>
            WtsActive, WtsDisconnected = 4
        }
    }
}
