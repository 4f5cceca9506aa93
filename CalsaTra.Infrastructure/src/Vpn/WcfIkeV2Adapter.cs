/*
 * Adapts IkeV2VpnService to the multi-protocol VPN adapter interface for IKEv2 only. Commands pass
 * through with the current OS username from the base class, and a connect request is converted
 * from domain server details, credentials and DNS servers into an IkeV2VpnConnectionConfig. The
 * constructor subscribes to the service's state and error events and re-raises them as domain
 * event args, so subscribers receive mapped values.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Infrastructure.Os;
using CalsaTra.ServiceContracts.Vpn.Models;
using VpnConnection = CalsaTra.ServiceContracts.Vpn.Models.VpnConnection;
using VpnTechnology = CalsaTra.Domain.Api.Models.VpnTechnology;

namespace CalsaTra.Infrastructure.Vpn
{
    public class WcfIkeV2Adapter : BaseVpnServiceAdapter, Domain.Vpn.MultiProtocolServerVpn.IVpnProtocolAdapter
    {
        private readonly IkeV2VpnService _ikeV2Service;

        public WcfIkeV2Adapter(IkeV2VpnService ikeV2Service, ICurrentOsUsername currentOsUsername) : base(currentOsUsername)
        {
            _ikeV2Service = ikeV2Service;

            // These handlers pass the service's sender through unchanged, whereas the
            // connect-failure path below raises ErrorOccurred with the adapter as sender.
            _ikeV2Service.StateChanged += (sender, e) => StateChanged?.Invoke(sender, Map(e.State, e.lastInitiatorWindowsUsername));
            _ikeV2Service.ErrorOccurred += (sender, e) => ErrorOccurred?.Invoke(sender, Map(e.error, e.lastInitiatorWindowsUsername));
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var (state, lastInitiatorWindowsUsername) = await _ikeV2Service.GetCurrentState();
            return Map(state, lastInitiatorWindowsUsername);
        }

        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            return vpnProtocol == VpnTechnology.IkeV2;
        }

        public Task ClearFootprint()
        {
            return _ikeV2Service.DeleteConnection(CurrentOsUsername.Username);
        }

        public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            try
            {
                // A null server or a null ConnectionAttempt, credentials or DNS servers throws
                // ArgumentNullException, checked in that order; it is not a DomainException, so it
                // skips the catch.
                await _ikeV2Service.Connect(Map(server?.ConnectionAttempt ?? throw new ArgumentNullException(nameof(server)), serviceCredentials ?? throw new ArgumentNullException(nameof(serviceCredentials)), dnsServers ?? throw new ArgumentNullException(nameof(dnsServers))), CurrentOsUsername.Username);
            }
            catch (DomainException e)
            {
                // A DomainException from the service is first reported as a CONNECTION_FAILED
                // error with no error code and the exception message, then rethrown so the caller
                // sees it too.
                ErrorOccurred?.Invoke(this, new VpnErrorEventArgs(Domain.Vpn.Models.VpnError.CONNECTION_FAILED, null, e.Message, true, server?.ConnectionAttempt));
                throw;
            }
        }

        public Task Disconnect()
        {
            return _ikeV2Service.Disconnect(CurrentOsUsername.Username);
        }

        private IkeV2VpnConnectionConfig Map(ConnectionAttemptInfo connectionAttempt, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            return new IkeV2VpnConnectionConfig
            {
                Username = serviceCredentials.Username,
                Password = serviceCredentials.Password,
                ConnectionAttempt = Map(connectionAttempt, dnsServers)
            };
        }

        private VpnErrorEventArgs Map(IkeV2Error error, string lastInitiatorWindowsUsername)
        {
            // Converts the service error's VPN error, code, message and server, plus the initiator
            // username, through the other Map overloads.
            return new VpnErrorEventArgs(Map(error.VpnError), error.ErrorCode, error.ErrorMsg, Map(lastInitiatorWindowsUsername), Map(error.Server));
        }
    }
}
