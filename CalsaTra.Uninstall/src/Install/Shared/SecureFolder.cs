/*
 * Ensures a folder exists as a real directory whose ACL matches the expected admin-only or
 * public-read set. The folder is recreated when it is missing, is a reparse point or carries
 * unexpected rules. EnsureNotCorrupted runs these checks in order and stops at the first one that
 * recreates the folder; only when all of them pass does it reapply the restrictive ACL to the
 * existing tree. Recreation goes through CreateSecureFolder, which throws CorruptedFolderException
 * unless the result is an empty non-reparse directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using CalsaTra.Install.Shared;

namespace CalsaTra.Install.Shared
{
    public class SecureFolder
    {
        /// <summary>
        /// The existence and reparse-point checks run before the permission check, so permissions
        /// are never read through a link. Any exception is logged and then rethrown to the caller.
        /// </summary>
        public static void EnsureNotCorrupted(string rootFolderPath, ILog log, bool isPublicRead = false,
            ISet<string> excludedSubfolders = null)
        {
            try
            {
                log.Log("Checking if folder " + rootFolderPath + " exists and create.");
                if (CreateIfNotExists(rootFolderPath, isPublicRead, log))
                    return;
                log.Log("Checking if folder " + rootFolderPath + " is symlink and recreate if needed.");
                if (RecreateIfSymLink(rootFolderPath, isPublicRead, log))
                    return;
                log.Log("Checking if folder " + rootFolderPath +
                        " has correct permissions and recreate if needed.");
                if (RecreateIfCorruptedPermissions(rootFolderPath, isPublicRead, log))
                    return;
                // Reached only for an existing real folder whose rules are all allowed. It
                // rewrites the root ACL and owner and resets non-excluded subfolders to inherit.
                FixIncorrectOwnerVulnerability(rootFolderPath, isPublicRead, excludedSubfolders);
            }
            catch (Exception e)
            {
                log.Log($"Failed secure folder {rootFolderPath} because of exception: {e}");
                throw;
            }
        }

        public static void SecurelyDelete(string folderPath)
        {
            // On Windows the tree is first restricted to Administrators and SYSTEM and then
            // deleted with all its contents; elsewhere only the recursive delete runs.
            if (OperatingSystem.IsWindows())
                FolderAccessControl.RestrictFolderPermissionsToAdmin(folderPath);
            Directory.Delete(folderPath, true);
        }

        private static void FixIncorrectOwnerVulnerability(string rootFolderPath, bool isPublicRead, ISet<string> excludedSubfolders)
        {
            FolderAccessControl.RestrictFolderPermissionsToAdmin(rootFolderPath, excludedSubfolders);

            if (isPublicRead)
            {
                FolderAccessControl.AddUsersReadAndExecute(rootFolderPath);
            }
        }

        private static bool CreateIfNotExists(string rootFolderPath, bool isPublicRead, ILog log)
        {
            if (Directory.Exists(rootFolderPath))
                return false;
            CreateSecureFolder(rootFolderPath, isPublicRead, log);
            return true;
        }

        private static bool RecreateIfSymLink(string rootFolderPath, bool isPublicRead, ILog log)
        {
            // IsSymlink is true for any directory with the ReparsePoint attribute, and false when
            // the path does not exist as a directory.
            if (!Symlink.IsSymlink(rootFolderPath))
                return false;
            //Directory unlink with deletion, not a folder structure delete
            Directory.Delete(rootFolderPath);
            CreateSecureFolder(rootFolderPath, isPublicRead, log);
            return true;
        }

        private static bool RecreateIfCorruptedPermissions(string folderPath, bool isPublicRead, ILog log)
        {
            if (IsCorrectPermissions(folderPath, isPublicRead, log))
                return false;
            log.Log("Permissions are incorrect recreating folder " + folderPath + ".");
            // The folder and everything in it are discarded rather than repaired, then rebuilt
            // empty.
            SecurelyDelete(folderPath);
            CreateSecureFolder(folderPath, isPublicRead, log);
            return true;
        }

        private static bool IsCorrectPermissions(string dirPath, bool isPublicRead, ILog log)
        {
            try
            {
                // The first entries of GetDirectoryRules come straight from the folder's current
                // descriptor, inherited entries included.
                var rules = FolderAccessControl.GetDirectoryRules(dirPath).Cast<FileSystemAccessRule>().ToList();

                var allowedRules = FolderAccessControl.GetAllowedRules(isPublicRead);

                log.Log("Current permissions for folder " + dirPath + ".");
                foreach (var rule in rules)
                {
                    log.Log(" --> " + rule.IdentityReference.Value);
                }

                // Permissions count as correct when no current rule falls outside the allowed set;
                // an allowed rule may be absent. For example, an inherited Administrators
                // full-control entry fails, because the allowed rules are explicit and the
                // comparer also compares IsInherited.
                return !rules.Except(allowedRules, new FileSystemAccessRuleComparer()).Any();
            }
            catch (Exception)
            {
                // Any failure to read or translate the rules counts as incorrect permissions,
                // which makes the caller delete and recreate the folder.
                return false;
            }
        }

        private static void CreateSecureFolder(string path, bool isPublicRead, ILog log)
        {
            // A plain file at the path would block CreateDirectory, so it is removed first.
            DeleteBlockingFile(path, log);

            log.Log("Creating " + path);
            Directory.CreateDirectory(path);
            FolderAccessControl.RestrictFolderPermissionsToAdmin(path);

            if (isPublicRead)
            {
                FolderAccessControl.AddUsersReadAndExecute(path);
            }

            // A newly created folder must be an empty real directory. A reparse point, or any
            // entry inside, throws CorruptedFolderException, which EnsureNotCorrupted logs and
            // rethrows.
            if (Symlink.IsSymlink(path) || !IsEmptyFolder(path))
                throw new CorruptedFolderException(path);
        }

        /// <summary>
        /// Returns false, not true, when the path is missing or cannot be enumerated, so an
        /// unreadable folder is treated as non-empty.
        /// </summary>
        public static bool IsEmptyFolder(string path)
        {
            if (!Directory.Exists(path))
                return false;
            try
            {
                return !Directory.EnumerateFileSystemEntries(path).Any();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// If <paramref name="path"/> points at a regular file, delete it,
        /// because a file and a directory cannot share the same path.
        /// The ReadOnly attribute is stripped first.
        /// </summary>
        private static void DeleteBlockingFile(string path, ILog log)
        {
            // Trailing separators are trimmed so that a path given as "C:\Data\" still names the
            // entry "C:\Data".
            var trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            try
            {
                // A missing path or parent throws one of the two caught not-found exceptions and
                // leaves nothing to delete. Other errors, such as access denied, propagate to the
                // caller.
                var attributes = File.GetAttributes(trimmed);
                if ((attributes & FileAttributes.Directory) != 0)
                    return;
                log.Log($"Path {trimmed} is a file, not a folder. Deleting it so the folder can be created.");
                if ((attributes & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(trimmed, attributes & ~FileAttributes.ReadOnly);
                File.Delete(trimmed);
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
        }
    }

    /// <summary>
    /// Carries the path of the folder that failed verification, so handlers can report which folder
    /// it was.
    /// </summary>
    public class CorruptedFolderException : Exception
    {
        public string Path { get; }

        public CorruptedFolderException(string path, Exception ex = null) : base($"Folder {path} is corrupted.", ex)
        {
            Path = path;
        }
    }
}
