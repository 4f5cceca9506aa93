/*
 * Relays always-on VPN state changes to clients: the constructor subscribes to the domain object's
 * StateChanged event, and each new state goes through the base class's SafeCall to the callback
 * contract's StateChanged.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.AlwaysOnVpn;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;
using CalsaTra.Service.Domain.AlwaysOnVpn;

namespace CalsaTra.Service.Communication.AlwaysOnVpn
{
    public class AlwaysOnVpnCallback : EventsCallback<IAlwaysOnVpnCallback>
    {
        public AlwaysOnVpnCallback(ILog log, IAlwaysOnVpn alwaysOnVpn) : base(log)
        {
            alwaysOnVpn.StateChanged += OnStateChanged;
        }

        private void OnStateChanged(object sender, AlwaysOnVpnStateBase newState)
        {
            SafeCall(c => c.StateChanged(newState));
        }
    }
}
