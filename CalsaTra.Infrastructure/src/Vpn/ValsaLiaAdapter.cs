/*
 * Adapts the ValsaLia service client, used for VpnTechnology.WireGuard, to the common VPN adapter
 * interface. Besides relaying state and error events like the other adapters, it listens for
 * ValsaLiaKeysChangedEvent and keeps the latest client private key. Connect needs that key
 * together with the server's public key. Connect also substitutes a fixed DNS pair when it
 * receives DnsServers.Empty, and each service call carries the current OS username.
 */
namespace CalsaTra.Infrastructure.Vpn
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using DalnoTro.Utils;
    using DalnoTro.Utils.VpnStateMachine.Events;
    using CalsaTra.Common.Domain.Encryption;
    using CalsaTra.Common.Domain.Exceptions;
    using CalsaTra.Domain.Api.Models;
    using CalsaTra.Domain.Events;
    using CalsaTra.Domain.Vpn;
    using CalsaTra.Domain.Vpn.Models;
    using CalsaTra.Infrastructure.Os;
    using CalsaTra.ServiceContracts.Vpn;
    using CalsaTra.ServiceContracts.Vpn.Models;

    public class ValsaLiaAdapter : BaseVpnServiceAdapter, IVpnServiceAdapter, IListen<ValsaLiaKeysChangedEvent>
    {
        private readonly ValsaLiaVpnService _valsaLiaVpnService;

        /// <summary>
        /// This fixed DNS pair is used by Connect only when the caller passes DnsServers.Empty.
        /// </summary>
        private readonly DnsServers _usualDnsServers = new DnsServers
        {
            PrimaryDns = IPAddress.Parse("1.1.1.1"),
            SecondaryDns = IPAddress.Parse("1.0.0.1")
        };

        /// <summary>
        /// Empty until the first ValsaLiaKeysChangedEvent arrives; each later event replaces
        /// the stored key.
        /// </summary>
        private Option<B2BSecureString> _clientPrivateKey;

        public ValsaLiaAdapter(ValsaLiaVpnService valsaLiaVpnService, ICurrentOsUsername currentOsUsername)
            : base(currentOsUsername)
        {
            _valsaLiaVpnService = valsaLiaVpnService;
            _valsaLiaVpnService.StateChanged += (sender, e) => StateChanged?.Invoke(sender, Map(e.Item1, e.Item2));
            _valsaLiaVpnService.ErrorOccurred += (sender, e) => ErrorOccurred?.Invoke(sender, Map(e.Item1, e.Item2));
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;

        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public bool CanConnect(VpnTechnology vpnProtocol)
        {
            return vpnProtocol == VpnTechnology.WireGuard;
        }

        public Task Handle(ValsaLiaKeysChangedEvent e)
        {
            // Stores the event's private key; a later event overwrites it, and Connect reads
            // whichever value is current when it runs.
            return SyncTask.Run(() => _clientPrivateKey = e.Private);
        }

        public async Task ClearFootprint()
        {
            // Here ClearFootprint removes the service's adapter for the current OS user, whereas
            // the OpenVPN adapter does nothing.
            await _valsaLiaVpnService.RemoveAdapter(CurrentOsUsername.Username);
        }

        public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            try
            {
                // DNS substitution runs before any argument check. Only a set equal to
                // DnsServers.Empty is replaced, and a null set is rejected later, when the config
                // is built.
                if (dnsServers == DnsServers.Empty)
                {
                    dnsServers = _usualDnsServers;
                }

                if (server == null)
                {
                    throw new ArgumentNullException(nameof(server));
                }

                // The config must carry the client key, so without a prior
                // ValsaLiaKeysChangedEvent the call fails here. The InvalidOperationException,
                // like the ArgumentNullException above it, is not a DomainException and raises no
                // ErrorOccurred.
                if (!_clientPrivateKey.HasValue)
                {
                    throw new InvalidOperationException(
                        $"Must get {nameof(ValsaLiaKeysChangedEvent)} before call of {nameof(Connect)}()");
                }

                // The stored key is converted to a plain string for the config through
                // B2BSecureString's explicit conversion.
                await _valsaLiaVpnService.Connect(
                    Map(
                        server,
                        (string)_clientPrivateKey.Value,
                        dnsServers ?? throw new ArgumentNullException(nameof(dnsServers))),
                    CurrentOsUsername.Username);
            }
            catch (DomainException e)
            {
                // A DomainException from the service is reported as Unknown through ErrorOccurred
                // and then rethrown.
                ErrorOccurred?.Invoke(
                    this,
                    new VpnErrorEventArgs(VpnError.Unknown, null, e.Message, true, server?.ConnectionAttempt));
                throw;
            }
        }

        public Task Disconnect()
        {
            return _valsaLiaVpnService.Disconnect(CurrentOsUsername.Username);
        }

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            var currentState = await _valsaLiaVpnService.GetCurrentState();
            return Map(currentState.Item1, currentState.Item2);
        }

        /// <summary>
        /// Unlike the other adapters, this mapping always reports the error kind as Unknown and
        /// passes no code, whatever the service reported.
        /// </summary>
        private VpnErrorEventArgs Map(ValsaLiaError error, string lastInitiatorWindowsUsername)
        {
            return new VpnErrorEventArgs(
                VpnError.Unknown,
                null,
                error.ErrorMsg,
                Map(lastInitiatorWindowsUsername),
                Map(error.Server));
        }

        /// <summary>
        /// The method is static because it uses only its arguments. It takes the IP and the
        /// client's VPN-local address from the connection attempt, and the public key from the
        /// server itself.
        /// </summary>
        private static ValsaLiaConnectionConfig Map(
            ServerDetails server,
            string clientPrivateKey,
            DnsServers dnsServers)
        {
            return new ValsaLiaConnectionConfig
            {
                Ip = server.ConnectionAttempt.Ip,
                ConnectionAttempt = Map(server.ConnectionAttempt),
                DnsHost = dnsServers.PrimaryDns,
                AlternativeDnsHost = dnsServers.SecondaryDns,
                ServerPublicKey = server.PublicKey,
                ClientPrivateKey = clientPrivateKey,
                ClientVpnLocalIp = server.ConnectionAttempt.ClientVpnLocalIp
            };
        }
    }
}
