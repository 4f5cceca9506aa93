/*
 * Builds and applies Windows directory ACLs that limit a folder to the built-in Administrators
 * group and the LocalSystem account, optionally granting Users read-and-execute.
 * RestrictFolderPermissionsToAdmin rewrites the root's ACL and owner, then walks every subfolder
 * that is not excluded and strips its explicit rules so it inherits from its parent.
 * GetAllowedRules and GetDirectoryRules supply the expected and actual rule sets that a caller
 * compares with FileSystemAccessRuleComparer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CalsaTra.Install.Shared
{
    public class FolderAccessControl
    {
        /// <summary>
        /// Well-known local SIDs are built with a null domain SID, which these built-in accounts do
        /// not need.
        /// </summary>
        private static readonly SecurityIdentifier AdminSid =
            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        private static readonly SecurityIdentifier SystemSid =
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

        private static readonly SecurityIdentifier EveryoneSid =
            new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        private static readonly SecurityIdentifier UsersSid =
            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        /// Creates the folder if it is missing. Exclusions are matched after NormalizePath and
        /// without regard to case; a null set excludes nothing.
        /// </summary>
        public static void RestrictFolderPermissionsToAdmin(string path, ISet<string> excludedSubfolders = null)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The descriptor is edited in memory and only takes effect at the SetAccessControl
            // call below.
            var security = new DirectoryInfo(path).GetAccessControl();

            // Disable inheritance and remove existing permissions
            security.SetAccessRuleProtection(true, false);
            // After this the in-memory ACL holds no entries at all, so the two rules added next
            // are the only ones.
            RemoveExplicitRules(security);

            // Grant SYSTEM & Administrators full control
            security.AddAccessRule(CreateFullControlRule(AdminSid));
            security.AddAccessRule(CreateFullControlRule(SystemSid));

            // Set Administrators as owner
            security.SetOwner(AdminSid);

            // Root protection, rules and owner are written in one call before any subfolder is
            // touched, so subfolders that are reset to inherit pick up the new entries.
            new DirectoryInfo(path).SetAccessControl(security);

            RestrictAllSubfolders(path, excludedSubfolders);
        }

        public static void AddUsersReadAndExecute(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var security = new DirectoryInfo(path).GetAccessControl();

            // Adds to the existing ACL rather than replacing it, so the Administrators and SYSTEM
            // entries set earlier stay in place.
            security.AddAccessRule(CreateReadAndExecuteRule(UsersSid));
            new DirectoryInfo(path).SetAccessControl(security);
        }

        /// <summary>
        /// Both factories set ContainerInherit and ObjectInherit with no propagation limit, so the
        /// rule reaches every subfolder and file below the folder.
        /// </summary>
        public static FileSystemAccessRule CreateFullControlRule(SecurityIdentifier securityIdentifier)
        {
            return new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                AccessControlType.Allow);
        }

        public static FileSystemAccessRule CreateReadAndExecuteRule(SecurityIdentifier securityIdentifier)
        {
            return new FileSystemAccessRule(securityIdentifier, FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                AccessControlType.Allow);
        }

        /// <summary>
        /// Expected rules are full control for Administrators and SYSTEM, plus read-and-execute for
        /// Users and Everyone when isPublicRead is true. The set uses the value comparer, so a
        /// freshly built CreateFullControlRule(AdminSid) is found in it.
        /// </summary>
        public static HashSet<FileSystemAccessRule> GetAllowedRules(bool isPublicRead)
        {
            var systemFullControlRule = CreateFullControlRule(SystemSid);
            var adminFullControlRule = CreateFullControlRule(AdminSid);

            var allowedRules = new HashSet<FileSystemAccessRule>(new FileSystemAccessRuleComparer())
            {
                adminFullControlRule,
                systemFullControlRule
            };

            if (!isPublicRead)
            {
                return allowedRules;
            }

            var usersReadAndExecuteRule = CreateReadAndExecuteRule(UsersSid);
            allowedRules.Add(usersReadAndExecuteRule);

            var everyoneReadAndExecuteRule = CreateReadAndExecuteRule(EveryoneSid);
            allowedRules.Add(everyoneReadAndExecuteRule);

            return allowedRules;
        }

        public static AuthorizationRuleCollection GetDirectoryRules(string dirPath)
        {
            // Returns both explicit and inherited rules, with identities as SIDs; callers compare
            // the result against GetAllowedRules.
            return new DirectoryInfo(dirPath).GetAccessControl()
                .GetAccessRules(true, true, typeof(SecurityIdentifier));
        }

        private static void RestrictAllSubfolders(string path, ISet<string> excludedSubfolders)
        {
            // Normalizing once here turns each subfolder check into a single set lookup. For
            // example, an exclusion of "C:\Data\Keep\" becomes "C:\Data\Keep" and matches a
            // discovered "c:\data\keep".
            var normalizedFolders = new HashSet<string>((excludedSubfolders ?? Enumerable.Empty<string>())
                .Select(NormalizePath), System.StringComparer.OrdinalIgnoreCase);

            RestrictSubfolders(path, normalizedFolders);
        }

        private static void RestrictSubfolders(string path, ISet<string> excludedFullPaths)
        {
            // Traversal is depth-first. An excluded folder is skipped together with its whole
            // subtree, because the recursive call sits inside the check.
            foreach (var d in Directory.GetDirectories(path))
            {
                if (!excludedFullPaths.Contains(NormalizePath(d)))
                {
                    var subSecurity = new DirectoryInfo(d).GetAccessControl();

                    // Protecting with preserve set to false drops the inherited entries, and
                    // RemoveExplicitRules drops the explicit ones. Once inheritance is re-enabled
                    // and written, the folder's effective rules come only from its parent.
                    subSecurity.SetAccessRuleProtection(true, false);
                    RemoveExplicitRules(subSecurity);
                    subSecurity.SetAccessRuleProtection(false, false);

                    new DirectoryInfo(d).SetAccessControl(subSecurity);
                    RestrictSubfolders(d, excludedFullPaths);
                }
            }
        }

        private static string NormalizePath(string path)
        {
            // GetFullPath resolves relative segments; TrimEnd removes trailing separators so
            // "C:\Foo" and "C:\Foo\" compare equal in the exclusion set.
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static void RemoveExplicitRules(DirectorySecurity directorySecurity)
        {
            // Only explicit rules are listed, as NTAccount identities. RemoveAccessRuleAll then
            // removes every rule of that identity and access type, whatever its rights.
            foreach (FileSystemAccessRule rule in
                     directorySecurity.GetAccessRules(true, false, typeof(NTAccount)))
            {
                directorySecurity.RemoveAccessRuleAll(rule);
            }
        }
    }
}
