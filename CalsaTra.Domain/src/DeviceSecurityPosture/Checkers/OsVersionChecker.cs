/*
 * Answers os_version rules with the operating system version. The result is built on the first
 * call and reused afterwards, so later OS changes are not seen. The OS Major, Build and Revision
 * values are passed, in that order, to the three-part Version.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Os;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;

namespace CalsaTra.Domain.DeviceSecurityPosture.Checkers
{
    public class OsVersionChecker : DspRuleCheckerBase
    {
        private readonly IOsInfo _osInfo;
        private VersionCriteriaDspRuleValueResult<Api.Models.DeviceSecurityPosture.Version> _cachedResult;

        public OsVersionChecker(IOsInfo osInfo) : base("os_version")
        {
            _osInfo = osInfo;
        }

        protected override Task<DspRuleResult> GetResultInternal(DspRule _)
        {
            return Task.FromResult((DspRuleResult)(_cachedResult ??= new VersionCriteriaDspRuleValueResult<Api.Models.DeviceSecurityPosture.Version>(new Api.Models.DeviceSecurityPosture.Version(_osInfo.Major, _osInfo.Build, _osInfo.Revision), Identifier)));
        }
    }
}
