namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    /// <summary>
    /// Result of a yes/no check, such as whether a file exists, with the value found.
    /// </summary>
    public class BoolCriteriaDspRuleValueResult : BoolCriteriaDspRuleResult
    {
        public BoolCriteriaDspRuleValueResult(bool value, string identifier) : base(identifier)
        {
            Value = value;
        }

        public bool Value { get; }

        public override bool Equals(object obj)
        {
            return obj is BoolCriteriaDspRuleValueResult other && Value == other.Value && base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
