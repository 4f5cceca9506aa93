/*
 * Mirrors the adapter's always-on VPN on/off state and republishes its state events through
 * IEvents. It also asks the adapter to reset the temporary turn-off deny intervals when the VPN
 * reaches Connected or the user repository reports an online login. The constructor hooks
 * StateChanged, so adapter events can update _isOn before or after Init, which reads the current
 * state once. Start only forwards a temporary turn-off request to the adapter.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.AlwaysOnVpn
{
    public class AlwaysOnVpnTemporaryOff : IAlwaysOnVpnTemporaryOff, IInitAsync, IListen<VpnStateChangedEvent>, IListen<UserRepositoryReadyEvent>
    {
        private readonly IAlwaysOnVpnTemporaryOffAdapter _alwaysOnVpnTemporaryOffAdapter;
        private readonly IEvents _events;
        /// <summary>
        /// Null until Init or a StateChanged event provides a state; a null state from
        /// GetCurrentState leaves it null.
        /// </summary>
        private bool? _isOn;

        public AlwaysOnVpnTemporaryOff(IAlwaysOnVpnTemporaryOffAdapter alwaysOnVpnTemporaryOffAdapter,
            IEvents events)
        {
            _alwaysOnVpnTemporaryOffAdapter = alwaysOnVpnTemporaryOffAdapter;
            _events = events;

            _alwaysOnVpnTemporaryOffAdapter.StateChanged += OnStateChanged;
        }

        public bool InitMustBeAwaitedBeforeAppStart => false;

        public async Task Init()
        {
            var state = await _alwaysOnVpnTemporaryOffAdapter.GetCurrentState();
            _isOn = state?.IsOn;

            if (state != null)
            {
                _events.PublishAndForget(state);
            }
        }

        public async Task Handle(VpnStateChangedEvent e)
        {
            // An unknown state (null) counts as on, so only a known false skips the reset on
            // connect.
            if (e.State == VpnState.Connected && (_isOn ?? true))
            {
                await _alwaysOnVpnTemporaryOffAdapter.ResetTemporaryTurnOffDenyIntervals();
            }
        }

        public async Task Handle(UserRepositoryReadyEvent e)
        {
            if (e.IsLoginOnline)
            {
                await _alwaysOnVpnTemporaryOffAdapter.ResetTemporaryTurnOffDenyIntervals();
            }
        }

        public async Task Start()
        {
            await _alwaysOnVpnTemporaryOffAdapter.TemporaryTurnOff();
        }

        private void OnStateChanged(object sender, AlwaysOnVpnStateEventBase e)
        {
            _isOn = e.IsOn;
            _events.PublishAndForget(e);
        }

        public interface IAlwaysOnVpnTemporaryOffAdapter
        {
            event EventHandler<AlwaysOnVpnStateEventBase> StateChanged;
            Task<AlwaysOnVpnStateEventBase> GetCurrentState();
            Task TemporaryTurnOff();
            Task ResetTemporaryTurnOffDenyIntervals();
        }
    }
}
