/*
 * Adapts the IKEv2 service client to the common VPN adapter interface. The constructor subscribes
 * once to the service's state and error events and re-raises them, mapped to VpnStateEventArgs and
 * VpnErrorEventArgs, while keeping the original sender. Connect, Disconnect and ClearFootprint
 * pass the current OS username with each call. Connect builds an IkeV2VpnConnectionConfig from the
 * server's connection attempt, the credentials and the DNS servers.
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

    public class IkeV2Adapter : BaseVpnServiceAdapter, IVpnServiceAdapter
    {
        private readonly IkeV2VpnService _ikeV2Service;

        public IkeV2Adapter(IkeV2VpnService ikeV2Service, ICurrentOsUsername currentOsUsername)
            : base(currentOsUsername)
        {
            _ikeV2Service = ikeV2Service;
            _ikeV2Service.StateChanged += (sender, e) => StateChanged?.Invoke(sender, Map(e.Item1, e.Item2));
            _ikeV2Service.ErrorOccurred += (sender, e) => ErrorOccurred?.Invoke(sender, Map(e.Item1, e.Item2));
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;

        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var currentState = await _ikeV2Service.GetCurrentState();
            return Map(currentState.Item1, currentState.Item2);
        }

        /// <summary>
        /// Only VpnTechnology.IkeV2 is accepted here; OpenVPN and WireGuard are handled by the
        /// other adapters.
        /// </summary>
        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            return vpnProtocol == VpnTechnology.IkeV2;
        }

        public Task ClearFootprint()
        {
            // Removes the connection held for the current OS user, whereas the OpenVPN adapter's
            // ClearFootprint does nothing.
            return _ikeV2Service.DeleteConnection(CurrentOsUsername.Username);
        }

        public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            try
            {
                // Arguments are checked left to right while the config is built, before the
                // service is called. A null server, or a server without a ConnectionAttempt,
                // throws ArgumentNullException named server. That exception is not a
                // DomainException, so it reaches the caller without raising ErrorOccurred.
                await _ikeV2Service.Connect(
                    Map(
                        server?.ConnectionAttempt ?? throw new ArgumentNullException(nameof(server)),
                        serviceCredentials ?? throw new ArgumentNullException(nameof(serviceCredentials)),
                        dnsServers ?? throw new ArgumentNullException(nameof(dnsServers))),
                    CurrentOsUsername.Username);
            }
            catch (DomainException e)
            {
                // A DomainException from the service is reported as an Unknown error with no code
                // and is then rethrown with its original stack. The fourth argument is true, where
                // mapped service errors pass the mapped initiator username.
                ErrorOccurred?.Invoke(
                    this,
                    new VpnErrorEventArgs(VpnError.Unknown, null, e.Message, true, server?.ConnectionAttempt));
                throw;
            }
        }

        public Task Disconnect()
        {
            return _ikeV2Service.Disconnect(CurrentOsUsername.Username);
        }

        private IkeV2VpnConnectionConfig Map(
            ConnectionAttemptInfo connectionAttempt,
            ServiceCredentials serviceCredentials,
            DnsServers dnsServers)
        {
            // Credentials and both DNS hosts are copied as given. The IP comes from the connection
            // attempt, which is also mapped into the config.
            return new IkeV2VpnConnectionConfig
            {
                Ip = connectionAttempt.Ip,
                Username = serviceCredentials.Username,
                Password = serviceCredentials.Password,
                ConnectionAttempt = Map(connectionAttempt),
                DnsHost = dnsServers.PrimaryDns,
                AlternativeDnsHost = dnsServers.SecondaryDns
            };
        }

        private VpnErrorEventArgs Map(IkeV2Error error, string lastInitiatorWindowsUsername)
        {
            // This mapping keeps the service's ErrorCode, which the OpenVPN mapping replaces with
            // null.
            return new VpnErrorEventArgs(
                Map(error.VpnError),
                error.ErrorCode,
                error.ErrorMsg,
                Map(lastInitiatorWindowsUsername),
                Map(error.Server));
        }
    }
}
