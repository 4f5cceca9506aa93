using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    /// <summary>
    /// Sends the device security posture check results on demand.
    /// </summary>
    public interface IDspCheckResultsSender
    {
        Task ForceSend(CancellationToken cancellationToken);
    }
}
