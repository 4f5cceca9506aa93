/*
 * Pairs a support level with an optional minimum supported version and compares the two by value.
 * AppVersioning's HasChanged relies on this Equals, so either field changing counts.
 */
using System;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    public class SupportabilityLevelInfo
    {
        public SupportabilityLevel Level { get; set; }
        public Option<Version> MinSupportedVersion { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SupportabilityLevelInfo info &&
                   Level == info.Level &&
                   MinSupportedVersion.Equals(info.MinSupportedVersion);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Level, MinSupportedVersion);
        }
    }
}
