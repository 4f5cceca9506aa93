/*
 * Exposes always-on VPN operations as one shared service instance whose calls run one at a time.
 * Each operation forwards to the injected domain object inside LogException, which also returns
 * the state for GetCurrentState. Clients learn of state changes through the callback passed to the
 * base class, and disposal stops the domain object.
 */
using System.ServiceModel;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;
using CalsaTra.ServiceContracts.AlwaysOnVpn;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;
using CalsaTra.Service.Domain.AlwaysOnVpn;

namespace CalsaTra.Service.Communication.AlwaysOnVpn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class AlwaysOnVpnService : ExceptionLoggingServiceWithCallbackBase<IAlwaysOnVpnCallback>, IAlwaysOnVpnService
    {
        private readonly IAlwaysOnVpn _alwaysOnVpn;

        public AlwaysOnVpnService(IAlwaysOnVpn alwaysOnVpn, ILog log, AlwaysOnVpnCallback callback) : base(callback, log)
        {
            _alwaysOnVpn = alwaysOnVpn;
        }

        public void TurnOn(bool isForced)
        {
            LogException(() => _alwaysOnVpn.TurnOn(isForced));
        }

        public void TurnOff(bool isForced)
        {
            LogException(() => _alwaysOnVpn.TurnOff(isForced));
        }

        public AlwaysOnVpnStateBase GetCurrentState()
        {
            return LogException(() => _alwaysOnVpn.GetCurrentState());
        }

        public void TemporaryTurnOff()
        {
            LogException(() => _alwaysOnVpn.TemporaryTurnOff());
        }

        public void ResetTemporaryTurnOffDenyIntervals()
        {
            // The contract's ResetTemporaryTurnOffDenyIntervals maps onto the domain method
            // ResetTemporaryOffDenyIntervals.
            LogException(() => _alwaysOnVpn.ResetTemporaryOffDenyIntervals());
        }

        protected override void UnsafeDispose()
        {
            // Runs when the service is disposed, and stops the domain object; unlike the
            // operations above, this call is not wrapped in LogException.
            _alwaysOnVpn.Stop();
        }
    }
}
