/*
 * Tells whether an exception is one of four types treated as registry access failures:
 * Win32Exception, SecurityException, UnauthorizedAccessException or IOException, subclasses
 * included.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security;

namespace CalsaTra.Infrastructure.General {
    public static class RegistryHelper {
        public static bool IsRegistryAccessException(Exception ex) {
            return ex is Win32Exception ||
                   ex is SecurityException ||
                   ex is UnauthorizedAccessException ||
                   ex is IOException;
        }
    }
}
