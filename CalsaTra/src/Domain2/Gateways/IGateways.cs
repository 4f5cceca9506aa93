/*
 * Forces a gateway refresh asynchronously, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Gateways
{
    public interface IGateways
    {
        Task ForceRefresh(CancellationToken cancellationToken = default);
    }
}
