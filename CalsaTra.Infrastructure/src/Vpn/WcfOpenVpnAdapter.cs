/*
 * Adapts an OpenVpnService to the VPN protocol adapter interface. The service's state and error
 * events, delivered as tuples, are re-raised as VpnStateEventArgs and VpnErrorEventArgs. Connect
 * checks its arguments, builds an OpenVpnConnectionConfig from server, credentials and DNS, and
 * passes the current OS username. A DomainException from the service is reported through
 * ErrorOccurred and rethrown.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.MultiProtocolServerVpn;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Infrastructure.Vpn
{
    public class WcfOpenVpnAdapter : BaseVpnServiceAdapter, IVpnProtocolAdapter
    {
        private readonly OpenVpnService _openVpnService;

        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public WcfOpenVpnAdapter(OpenVpnService openVpnService, Os.ICurrentOsUsername currentOsUsername) : base(currentOsUsername)
        {
            _openVpnService = openVpnService;
            // Subscriptions are made once in the constructor and keep the original sender, so
            // handlers see the service as sender rather than this adapter.
            _openVpnService.StateChanged += (sender, e) => StateChanged?.Invoke(sender, Map(e.Item1, e.Item2));
            _openVpnService.ErrorOccurred += (sender, e) => ErrorOccurred?.Invoke(sender, Map(e.Item1, e.Item2));
        }

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            (VpnConnection state, string lastInitiatorWindowsUsername) stateTuple = await _openVpnService.GetCurrentState();

            return Map(stateTuple.state, stateTuple.lastInitiatorWindowsUsername);
        }

        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            // Only the two OpenVPN transports are accepted; these are the same two values
            // Map(VpnTechnology) can translate without throwing.
            return vpnProtocol == VpnTechnology.OpenVPN_TCP || vpnProtocol == VpnTechnology.OpenVPN_UDP;
        }

        public Task ClearFootprint()
        {
            // Not implemented for OpenVPN implementation
            return Task.CompletedTask;
        }

        public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            try
            {
                await _openVpnService.Connect(
                        Map(
                            server?.ConnectionAttempt ?? throw new ArgumentNullException(nameof(server)),
                            serviceCredentials ?? throw new ArgumentNullException(nameof(serviceCredentials)),
                            dnsServers ?? throw new ArgumentNullException(nameof(dnsServers))),
                        CurrentOsUsername.Username
                    );
            }
            catch (DomainException e)
            {
                // Listeners are told of the failure before the exception is rethrown to the
                // caller.
                ErrorOccurred?.Invoke(this, new VpnErrorEventArgs(VpnError.VpnGenericServiceError, null, e.Message, true, server?.ConnectionAttempt));
                throw;
            }
        }

        public Task Disconnect()
        {
            return _openVpnService.Disconnect(CurrentOsUsername.Username);
        }

        private OpenVpnConnectionConfig Map(ConnectionAttemptInfo connectionAttempt, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            return new OpenVpnConnectionConfig
            {
                Username = serviceCredentials.Username,
                Password = serviceCredentials.Password,
                Protocol = Map(connectionAttempt.VpnProtocol),
                ConnectionAttempt = Map(connectionAttempt, dnsServers)
            };
        }

        private TransportProtocol Map(VpnTechnology protocol)
        {
            switch (protocol)
            {
                case VpnTechnology.OpenVPN_TCP: return TransportProtocol.Tcp;
                case VpnTechnology.OpenVPN_UDP: return TransportProtocol.Udp;
                // Any technology other than OpenVPN TCP or UDP throws here, while Connect is
                // building the config.
                default: throw new ArgumentException($"Got incorrect VpnProtocol: {protocol}.");
            }
        }

        private VpnErrorEventArgs Map(OpenVpnError error, string lastInitiatorWindowsUsername)
        {
            return new VpnErrorEventArgs(
                Map(error.VpnError),
                null,
                error.ErrorMsg,
                Map(lastInitiatorWindowsUsername),
                Map(error.Server)
            );
        }
    }
}
