/*
 * Submits a device security posture check result and returns the instruction that the evaluation
 * produces.
 */
using System.Threading.Tasks;
using System.Threading;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;

namespace CalsaTra.Domain.Api
{
    public interface IDspEvaluationApi
    {
        Task<DspInstruction> EvaluateDevice(DspCheckResult result, CancellationToken cancellationToken = default);
    }
}
