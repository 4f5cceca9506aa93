/*
 * Adapts ValsaLiaVpnService to the domain's protocol adapter interface. The constructor subscribes
 * to the service's state and error events and re-raises them as domain event args built by the
 * inherited Map helpers. Connect combines the server details, the DNS servers and the last stored
 * client keys into a contract config. Every request carries CurrentOsUsername.Username, and
 * incoming initiator names are compared against that same value.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Domain.Vpn.MultiProtocolServerVpn;
using CalsaTra.Infrastructure.Os;
using CalsaTra.ServiceContracts.Vpn.Models;
using VpnErrorEventArgs = CalsaTra.Domain.Vpn.Models.VpnErrorEventArgs;
using VpnStateEventArgs = CalsaTra.Domain.Vpn.Models.VpnStateEventArgs;
using VpnError = CalsaTra.Domain.Vpn.Models.VpnError;
using VpnTechnology = CalsaTra.Domain.Api.Models.VpnTechnology;
using ServerDetails = CalsaTra.Domain.Vpn.Models.ServerDetails;
using ValsaLiaConnectionConfig = CalsaTra.ServiceContracts.Vpn.Models.ValsaLiaConnectionConfig;

namespace CalsaTra.Infrastructure.Vpn;

/// <summary>
/// Handles the ValsaLia technology only. Service events are relayed in domain form, and the latest
/// client keys from ValsaLiaKeysChangedEvent are kept for the next Connect.
/// </summary>
public class WcfValsaLiaAdapter
    : BaseVpnServiceAdapter,
        IVpnProtocolAdapter,
        IListen<ValsaLiaKeysChangedEvent>
{
    private readonly ValsaLiaVpnService _valsaLiaVpnService;
    private ValsaLiaKeysChangedEvent _clientKeys;

    public WcfValsaLiaAdapter(ValsaLiaVpnService valsaLiaVpnService, ICurrentOsUsername currentOsUsername)
        : base(currentOsUsername)
    {
        _valsaLiaVpnService = valsaLiaVpnService;
        // The subscriptions are made in the constructor and are not removed here. The sender
        // passed on is the service, not this adapter.
        _valsaLiaVpnService.StateChanged += (sender, e) =>
            StateChanged?.Invoke(sender, Map(e.state, e.lastInitiatorWindowsUsername));
        _valsaLiaVpnService.ErrorOccurred += (sender, e) =>
            ErrorOccurred?.Invoke(sender, Map(e.error, e.lastInitiatorWindowsUsername));
    }

    public event EventHandler<VpnStateEventArgs> StateChanged;
    public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

    public bool CanConnect(VpnTechnology vpnProtocol)
    {
        return vpnProtocol == VpnTechnology.ValsaLia;
    }

    /// <summary>
    /// Keeps only the most recent event, so a later event replaces the earlier keys.
    /// </summary>
    public Task Handle(ValsaLiaKeysChangedEvent e)
    {
        return SyncTask.Run(() => _clientKeys = e);
    }

    public async Task ClearFootprint()
    {
        await _valsaLiaVpnService.RemoveAdapter(CurrentOsUsername.Username);
    }

    public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
    {
        try
        {
            // The argument checks run inside the call, before anything is sent. Map reads members
            // of _clientKeys, so a ValsaLiaKeysChangedEvent has to be handled before the first
            // Connect.
            await _valsaLiaVpnService.Connect(Map(server ?? throw new ArgumentNullException(nameof(server)),
                _clientKeys, dnsServers ?? throw new ArgumentNullException(nameof(dnsServers))), CurrentOsUsername.Username);
        }
        catch (DomainException e)
        {
            // A DomainException from the channel is also reported through ErrorOccurred. The
            // report carries the server's attempt when there is one and true in the
            // initiator-match position. The exception is then rethrown, so the caller still sees
            // the failure.
            ErrorOccurred?.Invoke(this,
                new VpnErrorEventArgs(VpnError.NoError, null, e.Message, true, server?.ConnectionAttempt));
            throw;
        }
    }

    public Task Disconnect()
    {
        return _valsaLiaVpnService.Disconnect(CurrentOsUsername.Username);
    }

    public async Task<VpnStateEventArgs> GetCurrentState()
    {
        var (c, lastInitiatorWindowsUsername) = await _valsaLiaVpnService.GetCurrentState();
        return Map(c, lastInitiatorWindowsUsername);
    }

    /// <summary>
    /// Service errors carry only a message, so this builds the domain error with NoError as its
    /// code and wraps the server attempt in an Option.
    /// </summary>
    private VpnErrorEventArgs Map(ValsaLiaError error, string lastInitiatorWindowsUsername)
    {
        return new VpnErrorEventArgs(VpnError.NoError, null, error.ErrorMsg, Map(lastInitiatorWindowsUsername),
            Map(error.Server));
    }

    /// <summary>
    /// A key that is absent from the event is sent as an empty string rather than null.
    /// </summary>
    private static ValsaLiaConnectionConfig Map(ServerDetails server, ValsaLiaKeysChangedEvent clientKeys, DnsServers dnsServers)
    {
        return new ValsaLiaConnectionConfig
        {
            ConnectionAttempt = Map(server.ConnectionAttempt, dnsServers),
            ClientPrivateKey = clientKeys.Private.HasValue ? (string)clientKeys.Private.Value : string.Empty,
            ClientPublicKey = clientKeys.Public.HasValue ? (string)clientKeys.Public.Value : string.Empty,
            ServerPublicKey = server.PublicKey
        };
    }
}
