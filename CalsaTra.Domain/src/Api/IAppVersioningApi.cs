/*
 * Fetches the app's supportability level, wrapped with an expiry, and can be cancelled by token.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IAppVersioningApi
    {
        Task<Expiring<SupportabilityLevelInfo>> GetStatus(CancellationToken cancellationToken = default);
    }
}
