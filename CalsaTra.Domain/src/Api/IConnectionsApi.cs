/*
 * Sends a connection info record through the API and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IConnectionsApi
    {
        Task SendConnectionInfo(ConnectionInfo connectionInfo, CancellationToken cancellation = default);
    }
}
