using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.ThreatProtection.Models;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Fetches the threat protection configuration, with an expiry.
    /// </summary>
    public interface IThreatProtectConfigurationApi
    {
        Task<Expiring<ThreatProtectConfig>> GetConfiguration(CancellationToken cancellationToken = default);
    }
}
