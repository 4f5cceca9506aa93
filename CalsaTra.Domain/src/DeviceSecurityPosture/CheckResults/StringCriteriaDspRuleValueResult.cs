/*
 * Adds a required value of any type to a string-criteria result, and the constructor throws on
 * null. Equality needs value, criteria and identifier all to match, and the hash XORs all three
 * hashes.
 */
using System;

namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    public class StringCriteriaDspRuleValueResult<T> : StringCriteriaDspRuleResult
    {
        public StringCriteriaDspRuleValueResult(T value, string identifier, string criteria) : base(identifier,
            criteria)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public T Value { get; }

        public override bool Equals(object obj)
        {
            return obj is StringCriteriaDspRuleValueResult<T> other &&
                   Value.Equals(other.Value) &&
                   base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
