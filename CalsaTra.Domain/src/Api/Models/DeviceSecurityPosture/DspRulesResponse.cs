/*
 * Holds the posture rules in four lists, each starting empty, and gives value equality by
 * comparing the lists one pair at a time.
 */
using System;
using System.Collections.Generic;

namespace CalsaTra.Domain.Api.Models.DeviceSecurityPosture
{
    /// <summary>
    /// The posture rules of the organisation, grouped by criteria kind.
    /// </summary>
    public class DspRulesResponse
    {
        /// <summary>
        /// Its elements' Equals also compares Path.
        /// </summary>
        public List<StringCriteriaDspRule> StringCriteria { get; set; } = new List<StringCriteriaDspRule>();
        public List<DspRule> BooleanCriteria { get; set; } = new List<DspRule>();
        public List<DspRule> VersionCriteria { get; set; } = new List<DspRule>();
        public List<DspRule> ArrayElementCriteria { get; set; } = new List<DspRule>();

        public override bool Equals(object obj)
        {
            // Elements compare in order, so the same rules listed in a different order make two
            // responses unequal.
            return obj is DspRulesResponse other &&
                   StringCriteria.SequenceEqualsNullProof(other.StringCriteria) &&
                   BooleanCriteria.SequenceEqualsNullProof(other.BooleanCriteria) &&
                   VersionCriteria.SequenceEqualsNullProof(other.VersionCriteria) &&
                   ArrayElementCriteria.SequenceEqualsNullProof(other.ArrayElementCriteria);
        }

        public override int GetHashCode()
        {
            // Hashes only the four counts, which equal responses share. A list set to null
            // contributes a null count.
            return HashCode.Combine(StringCriteria?.Count, BooleanCriteria?.Count, VersionCriteria?.Count, ArrayElementCriteria?.Count);
        }
    }
}
