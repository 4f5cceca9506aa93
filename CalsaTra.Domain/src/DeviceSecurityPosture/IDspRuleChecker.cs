using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    /// <summary>
    /// Answers the posture rules of one identifier.
    /// </summary>
    public interface IDspRuleChecker
    {
        bool IsForRule(DspRule rule);
        Task<DspRuleResult> GetResult(DspRule rule);
    }
}
