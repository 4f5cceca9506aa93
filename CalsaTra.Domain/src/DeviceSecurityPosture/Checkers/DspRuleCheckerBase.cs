/*
 * Base for device security posture checkers, each bound to one rule identifier.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;

namespace CalsaTra.Domain.DeviceSecurityPosture.Checkers
{
    public abstract class DspRuleCheckerBase : IDspRuleChecker
    {
        protected readonly string Identifier;

        protected DspRuleCheckerBase(string identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// Rejects a rule meant for another checker with InvalidOperationException naming both
        /// identifiers. Subclasses therefore implement GetResultInternal knowing the identifier
        /// already matches.
        /// </summary>
        public Task<DspRuleResult> GetResult(DspRule rule)
        {
            if (!IsForRule(rule))
            {
                throw new InvalidOperationException($"Expected rule {Identifier}, but got {rule.Identifier}.");
            }

            return GetResultInternal(rule);
        }

        /// <summary>
        /// Uses string equality, which is ordinal and case-sensitive.
        /// </summary>
        public bool IsForRule(DspRule criteria)
        {
            return criteria.Identifier == Identifier;
        }

        protected abstract Task<DspRuleResult> GetResultInternal(DspRule rule);
    }
}
