using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    /// <summary>
    /// Device security posture rules that can be fetched again on demand.
    /// </summary>
    public interface IDspRules
    {
        Task ForceRefresh(CancellationToken cancellationToken);
    }
}
