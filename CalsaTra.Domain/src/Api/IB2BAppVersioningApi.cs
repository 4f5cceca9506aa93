/*
 * Declares one asynchronous call that fetches a SupportabilityLevelInfo wrapped in Expiring, with
 * an optional cancellation token.
 */
using CalsaTra.Domain.Api.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Api
{
    public interface IB2BAppVersioningApi
    {
        Task<Expiring<SupportabilityLevelInfo>> GetStatus(CancellationToken cancellationToken = default);
    }
}
