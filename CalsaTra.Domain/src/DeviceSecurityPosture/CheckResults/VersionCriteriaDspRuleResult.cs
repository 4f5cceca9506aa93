namespace CalsaTra.Domain.DeviceSecurityPosture.CheckResults
{
    /// <summary>
    /// <see cref="VersionCriteriaDspRuleResult"/> derivates are returned by <see cref="IDspRuleChecker"/>
    /// implementations and shouldn't create own derivatives unless necessary.
    /// </summary>
    public abstract class VersionCriteriaDspRuleResult : DspRuleResult
    {
        /// <summary>
        /// The type check keeps version results apart from other kinds that share an identifier.
        /// </summary>
        protected VersionCriteriaDspRuleResult(string identifier) : base(identifier)
        {
        }

        public override bool Equals(object obj)
        {
            // Equality is by identifier and type only.
            return obj is VersionCriteriaDspRuleResult other && base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
