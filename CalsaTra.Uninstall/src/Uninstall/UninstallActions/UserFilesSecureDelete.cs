/*
 * Deletes the application folder under each user profile on the machine, and the shared folder
 * under common application data, using SecureFolder.SecurelyDelete. Profiles are found by listing
 * the siblings of the current user's profile directory. Each deletion is isolated, so one failure
 * does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalsaTra.Install.Shared;

namespace CalsaTra.Uninstall.UninstallActions
{
    public class UserFilesSecureDelete : IUninstallAction
    {
        /// <summary>
        /// Paths are relative to each profile directory; they are written with backslashes and
        /// converted to the platform separator before use.
        /// </summary>
        private readonly string[] _userFoldersToDelete =
        {
            "AppData\\Roaming\\CalsaTra"
        };

        public void Run()
        {
            var calsaTraUserFolders = GetAllUsersCalsaTraFolders();
            foreach (var userFolder in calsaTraUserFolders)
            {
                SafeSecurelyDeleteFolder(userFolder);
            }

            var programDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalsaTra");

            if (Directory.Exists(programDataFolderPath))
            {
                SafeSecurelyDeleteFolder(programDataFolderPath);
            }
        }

        private List<string> GetAllUsersCalsaTraFolders()
        {
            var foldersPath = new List<string>();
            try
            {
                // The parent of the current user's profile is taken as the directory holding all
                // profiles, and each of its subfolders is treated as a profile.
                var systemDrivePath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                var subfolders = Directory.GetDirectories(systemDrivePath.FullName);
                foreach (var folder in subfolders)
                {
                    foreach (var userPath in _userFoldersToDelete)
                    {
                        var path = Path.Combine(folder, userPath.Replace('\\', Path.DirectorySeparatorChar));
                        if (Directory.Exists(path))
                        {
                            foldersPath.Add(path);
                        }
                    }
                }

                return foldersPath;
            }
            catch (Exception)
            {
                // If listing fails partway through, the folders found so far are still returned.
                return foldersPath;
            }
        }

        /// <summary>
        /// Exceptions, such as access denied on another user's folder, are swallowed so the
        /// remaining folders are still processed.
        /// </summary>
        private void SafeSecurelyDeleteFolder(string path)
        {
            try
            {
                SecureFolder.SecurelyDelete(path);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
