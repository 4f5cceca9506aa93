using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Fetches the device security posture rules, with an expiry that tells when to fetch again.
    /// </summary>
    public interface IDspRulesApi
    {
        Task<Expiring<DspRulesResponse>> GetRules(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Fetches the server's preliminary device security posture verdict for a device.
    /// </summary>
    public interface IDspPreliminaryEvaluationApi
    {
        /// <summary>
        /// The instruction the server last decided for the device, before this device reports.
        /// </summary>
        Task<DspInstruction> GetPreliminaryInstruction(string deviceIdentifier, CancellationToken cancellationToken = default);
    }
}
