/*
 * Sends always-on VPN commands over a service channel and turns the service's state reports into
 * domain events. Each command wraps one contract call in the base class's Invoke and returns its
 * Task. GetCurrentState maps the reply before returning it. The service pushes state changes
 * through the callback interface, and those are mapped the same way and raised as StateChanged.
 */
namespace CalsaTra.Infrastructure.AlwaysOnVpn
{
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using CalsaTra.Common.Domain.Log;
    using CalsaTra.Domain.AlwaysOnVpn.Events;
    using CalsaTra.Domain.Events;
    using CalsaTra.Infrastructure.ServiceChannel;
    using CalsaTra.ServiceContracts.AlwaysOnVpn;
    using CalsaTra.ServiceContracts.AlwaysOnVpn.State;

    /// <summary>
    /// With UseSynchronizationContext off, WCF runs callbacks on its own threads instead of posting
    /// them to a captured synchronization context, so StateChanged handlers must not assume a UI
    /// thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class AlwaysOnVpnService : ServiceChannelWithCallback<IAlwaysOnVpnService>, IAlwaysOnVpnCallback, Domain.AlwaysOnVpn.IAlwaysOnVpnService
    {
        public AlwaysOnVpnService(IEvents events, ILog log, IInprocChannelFactory channelFactory)
            : base(events, log, channelFactory, "CalsaTra/AlwaysOnVpnService")
        {
        }

        public event EventHandler<AlwaysOnVpnStateEventBase> StateChanged;

        public Task TurnOn(bool isForced)
        {
            return Invoke(c => c.TurnOn(isForced));
        }

        public Task TurnOff(bool isForced)
        {
            return Invoke(c => c.TurnOff(isForced));
        }

        public Task<AlwaysOnVpnStateEventBase> GetCurrentState()
        {
            return this.Invoke(c => Map(c.GetCurrentState()));
        }

        public Task TemporaryTurnOff()
        {
            return Invoke(c => c.TemporaryTurnOff());
        }

        public Task ResetTemporaryTurnOffDenyIntervals()
        {
            return Invoke(c => c.ResetTemporaryTurnOffDenyIntervals());
        }

        /// <summary>
        /// This is implemented explicitly, so only the channel's callback dispatch reaches it; when
        /// there are no subscribers, the mapped event is discarded.
        /// </summary>
        void IAlwaysOnVpnCallback.StateChanged(AlwaysOnVpnStateBase newState)
        {
            StateChanged?.Invoke(this, Map(newState));
        }

        private AlwaysOnVpnStateEventBase Map(AlwaysOnVpnStateBase newState)
        {
            // Matches on the runtime type of the contract state. Each of the four known subtypes
            // maps to the event of the same meaning, carrying TimeLeft where it exists and always
            // carrying IsForced.
            AlwaysOnVpnStateEventBase stateEvent = newState switch
            {
                AlwaysOnVpnIsCurrentlyOff currentOff => new AlwaysOnVpnCurrentlyIsOffEvent(currentOff.IsForced),
                AlwaysOnVpnTemporaryTurnedOff turnedOff => new AlwaysOnVpnTemporaryTurnedOffEvent(turnedOff.TimeLeft, turnedOff.IsForced),
                AlwaysOnVpnTemporaryOffDenied turnOffDenied => new AlwaysOnVpnTemporaryTurnOffDeniedEvent(turnOffDenied.TimeLeft, turnOffDenied.IsForced),
                AlwaysOnVpnTemporaryOffAllowed turnOffAllowed => new AlwaysOnVpnTemporaryTurnOffAllowedEvent(turnOffAllowed.IsForced),
                _ => null,
            };

            if (stateEvent == null)
            {
                Log.Error($"Got unsupported type of {typeof(AlwaysOnVpnStateBase)}: {newState}. Emulating {nameof(AlwaysOnVpnTemporaryTurnOffAllowedEvent)}");
            }

            // Unknown states fall back to the allowed event but keep IsForced: an unrecognised
            // subtype with IsForced true yields AlwaysOnVpnTemporaryTurnOffAllowedEvent(true). A
            // null state also reaches this point and throws when IsForced is read.
            return stateEvent ?? new AlwaysOnVpnTemporaryTurnOffAllowedEvent(newState.IsForced);
        }
    }
}
