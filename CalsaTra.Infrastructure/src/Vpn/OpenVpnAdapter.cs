/*
 * Adapts the OpenVPN service client, covering both its TCP and UDP variants, to the common VPN
 * adapter interface. Service state and error events are re-raised, mapped to the shared event
 * args. Connect builds an OpenVpnConnectionConfig that includes a transport protocol chosen from
 * the connection attempt's VpnTechnology. Each service call carries the current OS username.
 */
namespace CalsaTra.Infrastructure.Vpn
{
    using System;
    using System.Threading.Tasks;
    using CalsaTra.Common.Domain.Exceptions;
    using CalsaTra.Domain.Api.Models;
    using CalsaTra.Domain.Vpn;
    using CalsaTra.Domain.Vpn.Models;
    using CalsaTra.Infrastructure.Os;
    using CalsaTra.ServiceContracts.Vpn;
    using CalsaTra.ServiceContracts.Vpn.Models;

    public class OpenVpnAdapter : BaseVpnServiceAdapter, IVpnServiceAdapter
    {
        private readonly OpenVpnService _openVpnService;

        public OpenVpnAdapter(OpenVpnService openVpnService, ICurrentOsUsername currentOsUsername)
            : base(currentOsUsername)
        {
            _openVpnService = openVpnService;
            _openVpnService.StateChanged += (sender, e) => StateChanged?.Invoke(sender, Map(e.Item1, e.Item2));
            _openVpnService.ErrorOccurred += (sender, e) => ErrorOccurred?.Invoke(sender, Map(e.Item1, e.Item2));
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;

        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var currentState = await _openVpnService.GetCurrentState();
            return Map(currentState.Item1, currentState.Item2);
        }

        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            // Both OpenVPN variants are accepted; these are exactly the two values the transport
            // mapping below can convert.
            return vpnProtocol == VpnTechnology.OpenVpnTcp || vpnProtocol == VpnTechnology.OpenVpnUdp;
        }

        public Task ClearFootprint()
        {
            // Nothing is removed for this protocol; the returned task is already complete.
            return Task.CompletedTask;
        }

        public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            try
            {
                // Null checks run left to right before the service is called. The resulting
                // ArgumentNullException is not a DomainException, and neither is an
                // ArgumentException from the protocol mapping, so both propagate without raising
                // ErrorOccurred.
                await _openVpnService.Connect(
                    Map(
                        server?.ConnectionAttempt ?? throw new ArgumentNullException(nameof(server)),
                        serviceCredentials ?? throw new ArgumentNullException(nameof(serviceCredentials)),
                        dnsServers ?? throw new ArgumentNullException(nameof(dnsServers))),
                    CurrentOsUsername.Username);
            }
            catch (DomainException e)
            {
                // A service-side DomainException is surfaced as an Unknown error through
                // ErrorOccurred and then rethrown, so the caller sees both the event and the
                // exception.
                ErrorOccurred?.Invoke(
                    this,
                    new VpnErrorEventArgs(VpnError.Unknown, null, e.Message, true, server?.ConnectionAttempt));
                throw;
            }
        }

        public Task Disconnect()
        {
            return _openVpnService.Disconnect(CurrentOsUsername.Username);
        }

        private OpenVpnConnectionConfig Map(
            ConnectionAttemptInfo connectionAttempt,
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers)
        {
            // Protocol is derived from the attempt's VpnProtocol; for example, OpenVpnUdp becomes
            // TransportProtocol.Udp and OpenVpnTcp becomes TransportProtocol.Tcp.
            return new OpenVpnConnectionConfig
            {
                Username = serviceCredentials.Username,
                Password = serviceCredentials.Password,
                Ip = connectionAttempt.Ip,
                Protocol = Map(connectionAttempt.VpnProtocol),
                ConnectionAttempt = Map(connectionAttempt),
                DnsHost = dnsServers.PrimaryDns,
                AlternativeDnsHost = dnsServers.SecondaryDns
            };
        }

        /// <summary>
        /// Only the two OpenVPN technologies map; anything else, such as IkeV2 or WireGuard, throws
        /// ArgumentException. That throw is reached only when Connect is given an attempt whose
        /// protocol CanConnect would reject.
        /// </summary>
        private TransportProtocol Map(VpnTechnology protocol)
        {
            switch (protocol)
            {
                case VpnTechnology.OpenVpnUdp:
                    return TransportProtocol.Udp;
                case VpnTechnology.OpenVpnTcp:
                    return TransportProtocol.Tcp;
                default:
                    throw new ArgumentException($"Got incorrect VpnProtocol: {protocol}.");
            }
        }

        private VpnErrorEventArgs Map(OpenVpnError error, string lastInitiatorWindowsUsername)
        {
            // The error code is always null here, while the IKEv2 mapping forwards the service's
            // code; VpnError and the server are mapped the same way in both.
            return new VpnErrorEventArgs(
                Map(error.VpnError),
                null,
                error.ErrorMsg,
                Map(lastInitiatorWindowsUsername),
                Map(error.Server));
        }
    }
}
