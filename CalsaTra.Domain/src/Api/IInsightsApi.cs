using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Looks up location and protection details for the current public IP, or for a VPN connection.
    /// </summary>
    public interface IInsightsApi
    {
        Task<Expiring<IpInsight>> GetIpInsight(CancellationToken cancellationToken = default);

        Task<Expiring<IpInsight>> GetIpInsightFromVpnConnectionInfo(IPAddress serverIp, IPAddress vpnLocalIp,
            VpnTechnology protocol, CancellationToken cancellationToken = default);
    }
}
