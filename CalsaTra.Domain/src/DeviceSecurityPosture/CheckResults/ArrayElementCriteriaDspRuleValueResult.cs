/*
 * Pairs a rule identifier with a checked value of any type. Two results are equal only when both
 * identifiers and values match. Unlike the other value results, a null value is accepted and
 * hashes as zero.
 */
namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    public class ArrayElementCriteriaDspRuleValueResult<T> : ArrayElementCriteriaDspRuleResult
    {
        public ArrayElementCriteriaDspRuleValueResult(T value, string identifier) : base(identifier)
        {
            Value = value;
        }

        public T Value { get; }

        public override bool Equals(object obj)
        {
            return obj is ArrayElementCriteriaDspRuleValueResult<T> other && Equals(Value, other.Value) &&
                   base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (Value != null ? Value.GetHashCode() : 0);
        }
    }
}
