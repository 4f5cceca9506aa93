/*
 * Declares calls that return Expiring-wrapped results: IP insight with no arguments, IP insight
 * built from VPN server and local addresses plus the VPN technology, and a
 * ThreatBlockConfiguration.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.ThreatBlock;

namespace CalsaTra.Domain.Api
{
    public interface IB2BIpApi
    {
        Task<Expiring<IpInsight>> GetIpInsight(CancellationToken cancellationToken = default);

        Task<Expiring<IpInsight>> GetIpInsightFromVpnConnectionInfo(IPAddress serverIp, IPAddress vpnLocalIp,
            VpnTechnology protocol, CancellationToken cancellationToken = default);

        Task<Expiring<ThreatBlockConfiguration>> GetThreatBlockDns(CancellationToken cancellation = default);
    }
}
