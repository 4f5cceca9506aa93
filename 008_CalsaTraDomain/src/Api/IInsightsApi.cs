using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    public interface IInsightsApi
    {
        Task<Expiring<IpInsight>> GetIpInsight(CancellationToken cancellationToken = default);

        Task<Expiring<IpInsight>> GetIpInsightFromVpnConnectionInfo(IPAddress serverIp, IPAddress vpnLocalIp,
            VpnTechnology protocol, CancellationToken cancellationToken = default);
    }
}
