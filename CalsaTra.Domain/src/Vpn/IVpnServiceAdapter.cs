/*
 * Per-protocol VPN backend. CanConnect reports which VpnTechnology it handles, and Connect
 * receives the server, credentials and DNS servers chosen by the caller; the backend also raises
 * state and error events.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    public interface IVpnServiceAdapter
    {
        event EventHandler<VpnStateEventArgs> StateChanged;
        event EventHandler<VpnErrorEventArgs> ErrorOccurred;
        
        bool CanConnect(VpnTechnology vpnProtocol);
        Task ClearFootprint();
        Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers);
        Task Disconnect();
        Task<VpnStateEventArgs> GetCurrentState();
    }
}
