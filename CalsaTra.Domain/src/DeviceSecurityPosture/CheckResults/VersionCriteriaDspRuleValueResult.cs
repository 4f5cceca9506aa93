/*
 * Version-criteria result carrying a value of any type. Unlike the array-element variant, it
 * rejects a null value in the constructor. Equality needs value and identifier to match, and the
 * hash XORs their hashes.
 */
using System;
using CalsaTra.Domain.DeviceSecurityPosture.Checkers;

namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    public class VersionCriteriaDspRuleValueResult<T> : VersionCriteriaDspRuleResult
    {
        public VersionCriteriaDspRuleValueResult(T value, string identifier) : base(identifier)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public T Value { get; }

        public override bool Equals(object obj)
        {
            return obj is VersionCriteriaDspRuleValueResult<T> other &&
                   Value.Equals(other.Value) &&
                   base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
