/*
 * Compares file-system access rules by value, so rule sets can be matched without regard to object
 * identity or to how the account is named. Identities are reduced to SIDs before comparison and
 * before hashing. As a result, an NTAccount and the SecurityIdentifier it translates to count as
 * the same principal.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CalsaTra.Install.Shared
{
    public sealed class FileSystemAccessRuleComparer : IEqualityComparer<FileSystemAccessRule>
    {
        public bool Equals(FileSystemAccessRule rule1, FileSystemAccessRule rule2)
        {
            // Every field must match, IsInherited included, so an inherited rule never equals an
            // otherwise identical explicit one.
            return ReferenceEquals(rule1, rule2) ||
                   rule1 != null && rule2 != null
                       && ToSid(rule1.IdentityReference).Equals(ToSid(rule2.IdentityReference))
                       && rule1.AccessControlType == rule2.AccessControlType
                       && rule1.FileSystemRights == rule2.FileSystemRights
                       && rule1.InheritanceFlags == rule2.InheritanceFlags
                       && rule1.PropagationFlags == rule2.PropagationFlags
                       && rule1.IsInherited == rule2.IsInherited
                ;
        }

        public int GetHashCode(FileSystemAccessRule rule)
        {
            return System.HashCode.Combine(ToSid(rule.IdentityReference), rule.FileSystemRights,
                rule.AccessControlType, rule.InheritanceFlags, rule.PropagationFlags, rule.IsInherited);
        }

        private static SecurityIdentifier ToSid(IdentityReference id)
        {
            // SIDs pass through unchanged; other identities are resolved through the system, and
            // Translate throws if a name cannot be mapped.
            return id as SecurityIdentifier ?? (SecurityIdentifier)id.Translate(typeof(SecurityIdentifier));
        }
    }
}
