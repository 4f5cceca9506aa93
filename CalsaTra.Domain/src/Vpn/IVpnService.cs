/*
 * VPN contract that takes only server details to connect. It also covers disconnecting, clearing
 * the footprint, reading state, setting DNS servers, and raising state and error events.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    public interface IVpnService
    {
        Task ClearFootprint();
        Task Connect(ServerDetails serverDetails);
        Task Disconnect();
        Task<VpnStateEventArgs> GetCurrentState();
        Task SetDnsServers(DnsServers dnsServers);

        event EventHandler<VpnStateEventArgs> StateChanged;
        event EventHandler<VpnErrorEventArgs> ErrorOccurred;
    }
}
