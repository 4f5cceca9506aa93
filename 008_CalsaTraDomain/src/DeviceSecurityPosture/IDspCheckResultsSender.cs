using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public interface IDspCheckResultsSender
    {
        Task ForceSend(CancellationToken cancellationToken);
    }
}
