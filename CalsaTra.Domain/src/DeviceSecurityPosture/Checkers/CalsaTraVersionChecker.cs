/*
 * Builds the result once in the constructor from the Major, Minor and Build parts of the given
 * version, dropping Revision. Every call returns that same result, whatever the rule. A null
 * version throws when its parts are read.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;

namespace CalsaTra.Domain.DeviceSecurityPosture.Checkers
{
    /// <summary>
    /// Reports this app's version for "calsatra_version" rules.
    /// </summary>
    public class CalsaTraVersionChecker : DspRuleCheckerBase
    {
        private readonly VersionCriteriaDspRuleValueResult<Api.Models.DeviceSecurityPosture.Version> _cachedResult;

        public CalsaTraVersionChecker(System.Version version) : base("calsatra_version")
        {
            _cachedResult =
                new VersionCriteriaDspRuleValueResult<Api.Models.DeviceSecurityPosture.Version>(
                    new Api.Models.DeviceSecurityPosture.Version(version.Major, version.Minor, version.Build),
                    Identifier);
        }

        protected override Task<DspRuleResult> GetResultInternal(DspRule _)
        {
            return Task.FromResult((DspRuleResult)_cachedResult);
        }
    }
}
