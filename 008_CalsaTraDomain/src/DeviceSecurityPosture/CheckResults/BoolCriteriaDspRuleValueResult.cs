namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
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
