using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.ThreatProtection.Models;

namespace CalsaTra.Domain.Api
{
    public interface IThreatProtectConfigurationApi
    {
        Task<Expiring<ThreatProtectConfig>> GetConfiguration(CancellationToken cancellationToken = default);
    }
}
