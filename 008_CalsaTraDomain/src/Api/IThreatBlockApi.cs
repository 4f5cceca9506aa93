using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.ThreatBlock;

namespace CalsaTra.Domain.Api
{
    public interface IThreatBlockApi
    {
        Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default);
    }
}
