/*
 * Connects the domain's Always On VPN ports to a WCF service at "CalsaTra/AlwaysOnVpnService"
 * through the callback-capable base channel. Commands and the state query each go through the base
 * class Invoke as a lambda over the service proxy. State the service pushes back arrives on the
 * callback contract and is raised as StateChanged. Pulled state from GetCurrentState and pushed
 * state both pass through Map, so subscribers and callers see the same domain event types.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Domain.Events;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.AlwaysOnVpn;
using State = CalsaTra.ServiceContracts.AlwaysOnVpn.State;

namespace CalsaTra.Infrastructure.AlwaysOnVpn
{
    /// <summary>
    /// Callbacks are not posted to a captured synchronization context, so StateChanged handlers may
    /// run on a WCF thread rather than the UI thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class WcfAlwaysOnVpnAdapter : ServiceChannelWithCallback<IAlwaysOnVpnService>,
        IAlwaysOnVpnCallback,
        CalsaTra.Domain.AlwaysOnVpn.AlwaysOnVpn.IAlwaysOnVpnAdapter,
        AlwaysOnVpnTemporaryOff.IAlwaysOnVpnTemporaryOffAdapter
    {
        /// <summary>
        /// Raised from the service callback with the already mapped state; nothing happens when no
        /// handler is attached.
        /// </summary>
        public event EventHandler<AlwaysOnVpnStateEventBase>? StateChanged;

        public WcfAlwaysOnVpnAdapter(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            ServiceChannelBase.ISharedDelayQueue sharedDelayQueue)
            : base(events, log, channelFactory, @"CalsaTra/AlwaysOnVpnService", sharedDelayQueue)
        {
        }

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
            // The mapping runs inside the Invoke lambda, so the returned task carries the domain
            // event, not the service state object.
            return Invoke(c => Map(c.GetCurrentState()));
        }

        public Task TemporaryTurnOff()
        {
            return Invoke(c => c.TemporaryTurnOff());
        }

        public Task ResetTemporaryTurnOffDenyIntervals()
        {
            return Invoke(c => c.ResetTemporaryTurnOffDenyIntervals());
        }

        void IAlwaysOnVpnCallback.StateChanged(State.AlwaysOnVpnStateBase newState)
        {
            StateChanged?.Invoke(this, Map(newState));
        }

        /// <summary>
        /// Each known service state subclass becomes its matching domain event, carrying TimeLeft
        /// where the state has one and IsForced in every case. An unknown subclass is logged as an
        /// error and becomes an allowed event, so the result is never null. For example, an
        /// unrecognised state with IsForced true yields
        /// AlwaysOnVpnTemporaryTurnOffAllowedEvent(true).
        /// </summary>
        private AlwaysOnVpnStateEventBase Map(State.AlwaysOnVpnStateBase newState)
        {
            AlwaysOnVpnStateEventBase? result = newState switch
            {
                State.AlwaysOnVpnIsCurrentlyOff _ =>
                    new AlwaysOnVpnCurrentlyIsOffEvent(newState.IsForced),
                State.AlwaysOnVpnTemporaryTurnedOff t =>
                    new AlwaysOnVpnTemporaryTurnedOffEvent(t.TimeLeft, t.IsForced),
                State.AlwaysOnVpnTemporaryOffDenied d =>
                    new AlwaysOnVpnTemporaryTurnOffDeniedEvent(d.TimeLeft, d.IsForced),
                State.AlwaysOnVpnTemporaryOffAllowed a =>
                    new AlwaysOnVpnTemporaryTurnOffAllowedEvent(a.IsForced),
                _ => null
            };

            if (result is null)
            {
                Log.Error($"Got unsupported type of {typeof(State.AlwaysOnVpnStateBase)}: {newState}. Emulating {nameof(AlwaysOnVpnTemporaryTurnOffAllowedEvent)}");
            }

            result ??= new AlwaysOnVpnTemporaryTurnOffAllowedEvent(newState.IsForced);
            return result;
        }
    }
}
