/*
 * Declares a single asynchronous call that sends a ConnectionInfo, with an optional cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IB2BConnectionsApi
    {
        Task SendConnectionInfo(ConnectionInfo connectionInfo, CancellationToken cancellation = default);
    }
}
