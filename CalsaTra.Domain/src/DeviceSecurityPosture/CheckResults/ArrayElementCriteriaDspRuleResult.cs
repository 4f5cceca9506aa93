using CalsaTra.Domain.DeviceSecurityPosture.Checkers;

namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
/// <summary>
/// <see cref="ArrayElementCriteriaDspRuleResult"/> derivates are returned by <see cref="IDspRuleChecker"/>
/// implementations and shouldn't create own derivatives unless necessary.
/// </summary>
    public abstract class ArrayElementCriteriaDspRuleResult : DspRuleResult
    {
        /// <summary>
        /// The type check keeps array-element results apart from other kinds that share an
        /// identifier.
        /// </summary>
        protected ArrayElementCriteriaDspRuleResult(string identifier) : base(identifier)
        {
        }

        public override bool Equals(object obj)
        {
            // Equality is by identifier and type only.
            return obj is ArrayElementCriteriaDspRuleResult other && base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
