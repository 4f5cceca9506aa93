/*
 * Declares calls that fetch DspRulesResponse rules wrapped in Expiring, request a preliminary
 * DspInstruction for a device identifier, and submit a DspCheckResult for evaluation.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;

namespace CalsaTra.Domain.Api
{
    public interface IB2BDspApi
    {
        Task<Expiring<DspRulesResponse>> GetRules(CancellationToken cancellationToken = default);

        Task<DspInstruction> GetPreliminaryInstruction(string deviceIdentifier, CancellationToken cancellationToken = default);

        /// <summary>
        /// Both this and GetPreliminaryInstruction return DspInstruction, so one handler can
        /// process either result.
        /// </summary>
        Task<DspInstruction> EvaluateDevice(DspCheckResult result, CancellationToken cancellationToken = default);
    }
}
