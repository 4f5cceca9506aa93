using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;

namespace CalsaTra.Domain.Api
{
    public interface IDspRulesApi
    {
        Task<Expiring<DspRulesResponse>> GetRules(CancellationToken cancellationToken = default);
    }

    public interface IDspPreliminaryEvaluationApi
    {
        /// <summary>
        /// The instruction the server last decided for the device, before this device reports.
        /// </summary>
        Task<DspInstruction> GetPreliminaryInstruction(string deviceIdentifier, CancellationToken cancellationToken = default);
    }
}
