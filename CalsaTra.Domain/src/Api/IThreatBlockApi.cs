using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.ThreatBlock;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Fetches the threat-blocking DNS configuration, with an expiry.
    /// </summary>
    public interface IThreatBlockApi
    {
        Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default);
    }
}
