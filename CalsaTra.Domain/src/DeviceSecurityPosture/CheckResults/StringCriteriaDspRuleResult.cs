/*
 * Base for string-criteria results that adds a required criteria string next to the identifier.
 * Equality needs both to match, and the hash XORs the identifier hash with the criteria hash.
 */
using System;

namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    public abstract class StringCriteriaDspRuleResult : DspRuleResult
    {
        protected StringCriteriaDspRuleResult(string identifier, string criteria) : base(identifier)
        {
            Criteria = criteria ?? throw new ArgumentNullException(nameof(criteria));
        }

        public string Criteria { get; }

        public override bool Equals(object obj)
        {
            return obj is StringCriteriaDspRuleResult other && Criteria == other.Criteria && base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Criteria.GetHashCode();
        }
    }
}
