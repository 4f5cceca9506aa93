/*
 * Holds the threat-protection configuration, compared by value so that a newly fetched copy equal
 * to the last one can be told apart from a real change.
 */
using System;

namespace CalsaTra.Domain.ThreatProtection.Models
{
    /// <summary>
    /// Threat-protection settings from the API: the reporting base address and the scan options.
    /// </summary>
    public class ThreatProtectConfig
    {
        public Uri TpBaseAddress { get; set; }

        public bool IsMachineLearningEnabled { get; set; }

        public bool IsDeepScanEnabled { get; set; }

        public override bool Equals(object obj)
        {
            // The static Equals call covers a null TpBaseAddress on either side; two configs with
            // the same address and both flags the same are equal. GetHashCode combines the same
            // three fields.
            return obj is ThreatProtectConfig other &&
                   Equals(TpBaseAddress, other.TpBaseAddress) &&
                   IsMachineLearningEnabled == other.IsMachineLearningEnabled &&
                   IsDeepScanEnabled == other.IsDeepScanEnabled;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(TpBaseAddress, IsMachineLearningEnabled, IsDeepScanEnabled);
        }
    }
}
