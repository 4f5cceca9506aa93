/*
 * Applies the same channel pattern to ValsaLia on "CalsaTra/ValsaLiaService". Commands and queries
 * go through Invoke as tasks, and service callbacks come back as StateChanged and ErrorOccurred,
 * each carrying the name of the initiating user. The class also acts as the key generator, asking
 * the service for a new private and public key pair.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.ValsaLia;

namespace CalsaTra.Infrastructure.Vpn;

/// <summary>
/// Callbacks are not posted to a synchronization context, so subscribers must cope with events
/// raised on whatever thread WCF uses.
/// </summary>
[CallbackBehavior(UseSynchronizationContext = false)]
public class ValsaLiaVpnService(
    IEvents events,
    ILog log,
    IInprocChannelFactory channelFactory,
    ServiceChannelBase.ISharedDelayQueue sharedDelayQueue)
    : ServiceChannelWithCallback<IValsaLiaService>(
            events,
            log,
            channelFactory,
            "CalsaTra/ValsaLiaService",
            sharedDelayQueue),
        IValsaLiaEventsCallback,
        IValsaLiaKeyGenerator
{
    public event EventHandler<(ValsaLiaError error, string lastInitiatorWindowsUsername)> ErrorOccurred;
    public event EventHandler<(VpnConnection state, string lastInitiatorWindowsUsername)> StateChanged;

    public void OnStateChanged(VpnConnection state, string lastInitiatorWindowsUsername)
    {
        StateChanged?.Invoke(this, (state, lastInitiatorWindowsUsername));
    }

    public void OnErrorOccurred(ValsaLiaError error, string lastInitiatorWindowsUsername)
    {
        ErrorOccurred?.Invoke(this, (error, lastInitiatorWindowsUsername));
    }

    /// <summary>
    /// WcfValsaLiaAdapter.ClearFootprint calls this with the current OS user name.
    /// </summary>
    public Task RemoveAdapter(string currentOsUsername)
    {
        return Invoke(c => c.RemoveAdapter(currentOsUsername));
    }

    public Task Connect(ValsaLiaConnectionConfig connectionConfig, string currentOsUsername)
    {
        return Invoke(c => c.Connect(connectionConfig, currentOsUsername));
    }

    public Task Disconnect(string currentOsUsername)
    {
        return Invoke(c => c.Disconnect(currentOsUsername));
    }

    public Task<(VpnConnection state, string lastInitiatorWindowsUsername)> GetCurrentState()
    {
        return Invoke(c => c.GetCurrentConnection());
    }

    /// <summary>
    /// The service returns the pair as (privateKey, publicKey), in that order.
    /// </summary>
    public Task<(string privateKey, string publicKey)> GenerateKeys()
    {
        return Invoke(c => c.GenerateKeys());
    }
}
