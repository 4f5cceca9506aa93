/*
 * Turns raw VPN state changes into VpnStateNotifyEvent notices. It remembers the last event and
 * handles only real transitions. It stops any pending timer, then publishes now, publishes later
 * through the timer if the state is still Connecting, or stays silent. A Connected notice follows
 * only a Connecting phase the user was told about or expected to hear of. Unknown transitions
 * throw.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Domain.VpnStatus
{
    public class VpnStateNotifyEvent
    {
        public VpnStateNotifyEvent(VpnStateChangedEvent vpnStateChangedEvent)
        {
            VpnStateChangedEvent = vpnStateChangedEvent;
        }
        
        public VpnStateChangedEvent VpnStateChangedEvent { get; }
    }
    
    public class VpnStateNotifications : IListen<VpnStateChangedEvent>
    {
        private readonly IEvents _events;
        private readonly ITimer _timer;
        /// <summary>
        /// Null until the first event, which is then treated as coming from Disconnected.
        /// </summary>
        private VpnStateChangedEvent _lastVpnStateChangedEvent;

        /// <summary>
        /// Set when the coming Connected should be announced. It is cleared once that notice is
        /// published or the attempt ends in Disconnected.
        /// </summary>
        private bool _shouldNotifyNextConnected;

        public VpnStateNotifications(IEvents events, ITimer timer)
        {
            _events = events;
            _timer = timer;
        }

        public Task Handle(VpnStateChangedEvent e)
        {
            return Run(() =>
            {
                var fromState = _lastVpnStateChangedEvent?.State ?? VpnState.Disconnected;
                HandleTransition(fromState, e.State, e);
                _lastVpnStateChangedEvent = e;
            });
        }

        private void HandleTransition(VpnState fromState, VpnState toState, VpnStateChangedEvent e)
        {
            // A repeated state is ignored and leaves any scheduled notice running.
            if (fromState == toState)
            {
                return;
            }
            
            // Any real transition cancels a scheduled Connecting notice. A reconnect that recovers
            // within 10 seconds therefore produces no notice.
            _timer.Stop();

            switch (fromState)
            {
                case VpnState.Disconnected:
                    // On a first connect, Connected is always announced. Connecting is announced
                    // only if it lasts 5 seconds.
                    if (toState == VpnState.Connecting)
                    {
                        _shouldNotifyNextConnected = true;
                        _timer.ScheduleOnce(TimeSpan.FromSeconds(5), PublishConnecting);
                        return;
                    }
                    // A jump straight to Connected is not announced.
                    if (toState == VpnState.Connected)
                    {
                        return;
                    }
                    break;
                
                case VpnState.Connected:
                    // A reconnect is announced only after 10 seconds. If it recovers sooner, the
                    // flag is still false, so no Connected notice follows.
                    if (toState == VpnState.Connecting)
                    {
                        _timer.ScheduleOnce(TimeSpan.FromSeconds(10), PublishConnecting);
                        return;
                    }
                    if (toState == VpnState.Disconnected)
                    {
                        // Borrows the previous event's info so the notice names the connection
                        // that dropped.
                        if (!e.ConnectionInfo.HasValue)
                        {
                            e = new VpnStateChangedEvent(e.State, _lastVpnStateChangedEvent.ConnectionInfo);
                        }
                        _events.PublishAndForget(new VpnStateNotifyEvent(e));
                        return;
                    }
                   break;
                
                case VpnState.Connecting:
                    if (toState == VpnState.Connected)
                    {
                        if (_shouldNotifyNextConnected)
                        {
                            _shouldNotifyNextConnected = false;
                            _events.PublishAndForget(new VpnStateNotifyEvent(e));
                        }
                        return;
                    }
                    if (toState == VpnState.Disconnected)
                    {
                        _shouldNotifyNextConnected = false;
                        return;
                    }
                    break;
            }
            
            // Reached for any transition not handled above, such as from Disconnected to a state
            // other than Connecting or Connected.
            throw new ArgumentOutOfRangeException($"{nameof(VpnStateNotifications)} got unknown VpnState transition: from {fromState} to {toState}");
        }

        /// <summary>
        /// Timer callback. It rechecks the state because the connection may have left Connecting.
        /// It sets the flag so the later Connected is announced too.
        /// </summary>
        private Task PublishConnecting()
        {
            return Run(() =>
            {
                if (_lastVpnStateChangedEvent.State != VpnState.Connecting)
                {
                    return;
                }
                _shouldNotifyNextConnected = true;
                _events.PublishAndForget(new VpnStateNotifyEvent(_lastVpnStateChangedEvent));
            });
        }
    }
}
