using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Gateways
{
    public interface IGateways
    {
        Task ForceRefresh(CancellationToken cancellationToken = default);
    }
}
