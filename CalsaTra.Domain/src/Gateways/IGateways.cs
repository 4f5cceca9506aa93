using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Gateways
{
    /// <summary>
    /// Gateway list that can be fetched again on demand.
    /// </summary>
    public interface IGateways
    {
        Task ForceRefresh(CancellationToken cancellationToken = default);
    }
}
