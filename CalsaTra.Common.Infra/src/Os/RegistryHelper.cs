/*
 * Decides whether an exception is one of the kinds registry access can raise (Win32, security,
 * access-denied or I/O), so callers can catch only those.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security;

namespace CalsaTra.Common.Infra.Os
{
    public static class RegistryHelper
    {
        public static bool IsRegistryAccessException(Exception ex)
        {
            return
                ex is Win32Exception or SecurityException or UnauthorizedAccessException or IOException;
        }
    }
}
