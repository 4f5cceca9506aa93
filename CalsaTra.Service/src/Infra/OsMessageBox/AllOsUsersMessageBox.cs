/*
 * Shows one message to the users of all logged-on OS sessions through WTSSendMessage, keeping at
 * most one box open per session. Show reads the current session ids and starts a blocking send on
 * a pool task for each id not in _osUsersWithOpenedMessageBoxes. That task's continuation removes
 * the id once the send returns. Show and the continuations share this list under
 * _shownMessagesLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.OsMessageBox;

namespace CalsaTra.Service.Infra.OsMessageBox
{
    public partial class AllOsUsersMessageBox : IOsMessageBox
    {
        public bool Show(string message)
        {
            // A blank message is logged with the current stack trace and nothing is shown.
            if (string.IsNullOrWhiteSpace(message))
            {
                _log.Error("Attempted to show empty osMessageBox\r\n" + Environment.StackTrace);
                return false;
            }

            lock (_shownMessagesLock)
            {
                var usersSessionIds = GetOsUsersSessionIds(message);
                var wasNewMessageBoxShown = false;
                foreach (var osUserSessionId in usersSessionIds.Where(id => !_osUsersWithOpenedMessageBoxes.Contains(id)))
                {
                    // Task.Run keeps Show from blocking until each user answers; the continuation
                    // runs however the send ends, so the session can get a box again.
                    Task.Run(() => MessageBoxShowBlocking(message, osUserSessionId))
                        .ContinueWith(_ =>
                        {
                            // The continuation runs on another thread, so it takes the same lock
                            // before changing the list.
                            lock (_shownMessagesLock)
                            {
                                _osUsersWithOpenedMessageBoxes.Remove(osUserSessionId);
                            }
                        });
                    wasNewMessageBoxShown = true;
                }
                
                // The list becomes all current session ids, including ones skipped above. Example:
                // with open {1} and sessions {1, 2}, only session 2 gets a box, the list becomes
                // {1, 2} and Show returns true.
                _osUsersWithOpenedMessageBoxes = usersSessionIds;
                return wasNewMessageBoxShown;
            }
        }
        
        /// <summary>
        /// Replaced wholesale by Show, so ids of sessions that are no longer logged on drop out.
        /// </summary>
        private List<uint> _osUsersWithOpenedMessageBoxes = new();
        private readonly object _shownMessagesLock = new object();

        private readonly string _messageBoxTitle;
        private readonly ILog _log;

        public AllOsUsersMessageBox(string messageBoxTitle, ILog log)
        {
            _messageBoxTitle = messageBoxTitle;
            _log = log;
        }

        /// <summary>
        /// Ids of the sessions of logged-on OS users; none when they cannot be read.
        /// </summary>
        private List<uint> GetOsUsersSessionIds(string message)
        {
            try
            {
                return SharedNativeMethods.NativeMethods.GetOsUsersSessions().Select(s => s.Id).ToList();
            }
            catch (Exception e)
            {
                _log.Error($"Could not get OS users sessions to show message: {message}", e);
                // An empty result makes Show show nothing, clear its list and return false.
                return new List<uint>();
            }
        }

        private void MessageBoxShowBlocking(string message, uint sessionId)
        {
            try
            {
                NativeMethods.ShowMessageInOsUserSession(sessionId, _messageBoxTitle, message);
            }
            catch (Win32Exception e)
            {
                _log.Error("Native method ShowMessageInOsUserSession failed with exception", e);
            }
        }
        
        // See: https://learn.microsoft.com/en-us/windows/win32/termserv/wtssendmessage
        private static class NativeMethods
        {
            private const uint MB_OK = 0x0;
            
            [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            static extern bool WTSSendMessage(
                IntPtr hServer, [MarshalAs(UnmanagedType.U4)] UInt32 sessionId, String? pTitle, [MarshalAs(UnmanagedType.U4)] UInt32 titleLength,
                String? pMessage, [MarshalAs(UnmanagedType.U4)] UInt32 messageLength, [MarshalAs(UnmanagedType.U4)] UInt32 style, [MarshalAs(UnmanagedType.U4)] UInt32 timeout,
                [MarshalAs(UnmanagedType.U4)] out UInt32 pResponse, bool bWait);

            /// <summary>
            /// IntPtr.Zero addresses the local server; the returned flag and the response are not
            /// read.
            /// </summary>
            public static void ShowMessageInOsUserSession(uint sessionId, string title, string msg)
            {
                // The lengths are in bytes of the UTF-16 strings. A zero timeout with bWait set
                // blocks until the user answers.
                WTSSendMessage(IntPtr.Zero, sessionId, title, (uint)(title.Length * sizeof(char)), msg,
                    (uint)(msg.Length * sizeof(char)), MB_OK, 0, out var response, true);
            }
        }
    }
}
