using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public interface IDspRules
    {
        Task ForceRefresh(CancellationToken cancellationToken);
    }
}
