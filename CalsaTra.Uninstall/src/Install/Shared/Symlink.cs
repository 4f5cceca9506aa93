/*
 * Wraps the Windows CreateSymbolicLink call for file and directory links, and detects whether a
 * directory is a reparse point. The two public creators share Create, which picks the directory or
 * file flag and adds the unprivileged-create flag when requested. Create also turns a false return
 * into a Win32Exception carrying the last error code.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace CalsaTra.Install.Shared
{
    public class Symlink
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);

        private const int
            SYMBOLIC_LINK_FLAG_FILE = 0,
            SYMBOLIC_LINK_FLAG_DIRECTORY = 1,
            SYMBOLIC_LINK_FLAG_ALLOW_UNPRIVILEGED_CREATE =
                0x2; // Requires Developer Mode on Windows for the flag to work

        /// <summary>
        /// Any reparse point counts, such as a junction, not only a symbolic link. A file or a
        /// missing path yields false.
        /// </summary>
        public static bool IsSymlink(string path)
        {
            if (!Directory.Exists(path)) return false;
            var pathInfo = new DirectoryInfo(path);
            return pathInfo.Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        public static void CreateFileSymlink(string linkPath, string targetPath, bool allowUnprivileged = true) =>
            Create(linkPath, targetPath, false, allowUnprivileged);

        public static void CreateDirectorySymlink(string linkPath, string targetPath, bool allowUnprivileged = true) =>
            Create(linkPath, targetPath, true, allowUnprivileged);

        private static void Create(string linkPath, string targetPath, bool isDirectory, bool allowUnprivileged)
        {
            // For example, a directory link with allowUnprivileged true gives flags 1 | 2 = 3, and
            // a file link with allowUnprivileged false gives 0.
            var flags = isDirectory ? SYMBOLIC_LINK_FLAG_DIRECTORY : SYMBOLIC_LINK_FLAG_FILE;
            if (allowUnprivileged && IsWindows10OrLater())
                flags |= SYMBOLIC_LINK_FLAG_ALLOW_UNPRIVILEGED_CREATE;

            if (!CreateSymbolicLink(linkPath, targetPath, flags))
            {
                // The import sets SetLastError, and the error is read right after the failing
                // call, so the code belongs to that call.
                var err = Marshal.GetLastWin32Error();
                throw new Win32Exception(err, $"CreateSymbolicLink failed (error {err})");
            }
        }

        private static bool IsWindows10OrLater()
        {
            var v = Environment.OSVersion.Version;
            return v.Major > 10 || (v.Major == 10 && v.Minor >= 0); // Windows 10 and above
        }
    }
}
