/*
 * Client side of the IKEv2 VPN service channel: Connect, Disconnect, DeleteConnection and
 * GetCurrentState each forward one call to IIkeV2Service through the inherited Invoke, while the
 * service's callbacks arrive through IIkeV2EventsCallback and are re-raised as the ErrorOccurred
 * and StateChanged events, each carrying the Windows username of the last initiator.
 */
using CalsaTra.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.Vpn.IkeV2;
using CalsaTra.ServiceContracts.Vpn.Models;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Vpn
{
    /// <summary>
    /// With UseSynchronizationContext off, WCF does not marshal callbacks to the creating thread's
    /// synchronization context, so event handlers run on a WCF thread and have to do their own
    /// dispatching.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class IkeV2VpnService : ServiceChannelWithCallback<IIkeV2Service>, IIkeV2EventsCallback
    {
        public event EventHandler<(IkeV2Error error, string lastInitiatorWindowsUsername)> ErrorOccurred;
        public event EventHandler<(VpnConnection State, string lastInitiatorWindowsUsername)> StateChanged;

        public IkeV2VpnService(IEvents events, ILog log, IInprocChannelFactory channelFactory,
            ServiceChannelBase.ISharedDelayQueue sharedDelayQueue) : base(events, log, channelFactory, "CalsaTra/IkeV2VpnService", sharedDelayQueue)
        {
        }

        public Task Disconnect(string currentOsUsername)
        {
            return Invoke(c => c.Disconnect(currentOsUsername));
        }

        public Task Connect(IkeV2VpnConnectionConfig connectionConfig, string currentOsUsername)
        {
            return Invoke(c => c.Connect(connectionConfig, currentOsUsername));
        }

        public Task DeleteConnection(string currentOsUsername)
        {
            return Invoke(c => c.DeleteConnection(currentOsUsername));
        }

        public async Task<(VpnConnection, string)> GetCurrentState()
        {
            return await Invoke(c => c.GetCurrentConnection());
        }

        public void OnErrorOccurred(IkeV2Error error, string lastInitiatorWindowsUsername)
        {
            // The null-conditional invoke turns a callback with no subscribers into a no-op.
            ErrorOccurred?.Invoke(this, (error, lastInitiatorWindowsUsername));
        }

        public void OnStateChanged(VpnConnection state, string lastInitiatorWindowsUsername)
        {
            this.StateChanged?.Invoke(this, (state, lastInitiatorWindowsUsername));
        }
    }
}
