/*
 * Device security posture payload: rule results split by criteria type, plus a device identifier,
 * an app version and a fixed platform. The constructor sorts the mixed input into four arrays
 * once. Equality and hashing use the identifier, the version and the four lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DalnoTro.Utils;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;

namespace CalsaTra.Domain.Api.Models.DeviceSecurityPosture
{
    public class DspCheckResult
    {
        public DspCheckResult(string deviceIdentifier, string calsaTraVersion, IEnumerable<DspRuleResult> all)
        {
            // OfType filters by runtime type, so a rule result of any other subclass lands in none
            // of the four lists and is dropped; each list keeps its input order.
            StringCriteria = all.OfType<StringCriteriaDspRuleResult>().ToArray();
            VersionCriteria = all.OfType<VersionCriteriaDspRuleResult>().ToArray();
            BooleanCriteria = all.OfType<BoolCriteriaDspRuleResult>().ToArray();
            ArrayElementCriteria = all.OfType<ArrayElementCriteriaDspRuleResult>().ToArray();

            DeviceIdentifier = deviceIdentifier;
            CalsatraVersion = calsaTraVersion;
        }

        public string DeviceIdentifier   { get; }
        public string CalsatraVersion   { get; }
        /// <summary>
        /// Constant value, left out of both equality and hashing.
        /// </summary>
        public string PlatformIdentifier => "Windows";
        
        public IEnumerable<DspRuleResult> StringCriteria       { get; }
        public IEnumerable<DspRuleResult> VersionCriteria      { get; }
        public IEnumerable<DspRuleResult> BooleanCriteria      { get; }
        public IEnumerable<DspRuleResult> ArrayElementCriteria { get; }

        public override bool Equals(object? obj)
        {
            // Identifier and version compare by string value; each criteria list is compared
            // through SequenceEqualsNullProof.
            return obj is DspCheckResult result &&
                   DeviceIdentifier  == result.DeviceIdentifier                    &&
                   CalsatraVersion  == result.CalsatraVersion                    &&
                   StringCriteria.SequenceEqualsNullProof(result.StringCriteria)   &&
                   VersionCriteria.SequenceEqualsNullProof(result.VersionCriteria) &&
                   BooleanCriteria.SequenceEqualsNullProof(result.BooleanCriteria) &&
                   ArrayElementCriteria.SequenceEqualsNullProof(result.ArrayElementCriteria);
        }

        public override int GetHashCode()
        {
            // Combines the same six values that Equals checks, so the platform stays out of both.
            return HashCode.Combine(
                DeviceIdentifier,
                CalsatraVersion,
                StringCriteria?.GetIEnumerableHashCode(),
                VersionCriteria?.GetIEnumerableHashCode(),
                BooleanCriteria?.GetIEnumerableHashCode(),
                ArrayElementCriteria?.GetIEnumerableHashCode()
            );
        }
    }
}
