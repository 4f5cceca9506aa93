/*
 * Base for boolean-criteria rule results. It adds no data, so two instances are equal when both
 * derive from it and share an identifier.
 */
namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    public abstract class BoolCriteriaDspRuleResult : DspRuleResult
    {
        protected BoolCriteriaDspRuleResult(string identifier) : base(identifier)
        {
        }

        public override bool Equals(object obj)
        {
            return obj is BoolCriteriaDspRuleResult other && base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
