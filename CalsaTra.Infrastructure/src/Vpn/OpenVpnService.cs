/*
 * Exposes the OpenVPN operations of the channel "CalsaTra/OpenVpnService" as tasks and relays the
 * service's callbacks as .NET events. Requests go out through the base class's Invoke, tagged with
 * the OS user name the caller passes. State and error callbacks arrive through the
 * IOpenVpnEventsCallback methods and are raised unchanged, together with the initiator name.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.OpenVpn;
using OpenVpnConnectionConfig = CalsaTra.ServiceContracts.Vpn.Models.OpenVpnConnectionConfig;

namespace CalsaTra.Infrastructure.Vpn;

/// <summary>
/// With UseSynchronizationContext off, WCF does not marshal callbacks to the creating thread's
/// synchronization context, so ErrorOccurred and StateChanged can fire on thread-pool threads.
/// </summary>
[CallbackBehavior(UseSynchronizationContext = false)]
public class OpenVpnService(
    IEvents events,
    ILog log,
    IInprocChannelFactory channelFactory,
    ServiceChannelBase.ISharedDelayQueue sharedDelayQueue)
    : ServiceChannelWithCallback<IOpenVpnService>(
            events,
            log,
            channelFactory,
            "CalsaTra/OpenVpnService",
            sharedDelayQueue),
        IOpenVpnEventsCallback
{
    public event EventHandler<(OpenVpnError error, string lastInitiatorWindowsUsername)> ErrorOccurred;
    public event EventHandler<(VpnConnection state, string lastInitiatorWindowsUsername)> StateChanged;

    public Task Disconnect(string currentOsUsername)
    {
        return Invoke(c => c.Disconnect(currentOsUsername));
    }

    public Task Connect(OpenVpnConnectionConfig connectionConfig, string currentOsUsername)
    {
        return Invoke(c => c.Connect(connectionConfig, currentOsUsername));
    }

    public async Task<(VpnConnection state, string lastInitiatorWindowsUsername)> GetCurrentState()
    {
        return await Invoke(c => c.GetCurrentConnection());
    }

    public void OnErrorOccurred(OpenVpnError error, string lastInitiatorWindowsUsername)
    {
        ErrorOccurred?.Invoke(this, (error, lastInitiatorWindowsUsername));
    }

    public void OnStateChanged(VpnConnection state, string lastInitiatorWindowsUsername)
    {
        StateChanged?.Invoke(this, (state, lastInitiatorWindowsUsername));
    }
}
