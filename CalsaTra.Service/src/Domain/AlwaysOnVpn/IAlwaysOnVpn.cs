/*
 * Defines the always-on VPN domain object: the service forwards client commands and state queries
 * to it, the callback subscribes to StateChanged, and IInitAsync adds an initialization step.
 */
using System;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;

namespace CalsaTra.Service.Domain.AlwaysOnVpn
{
    public interface IAlwaysOnVpn : IInitAsync
    {
        event EventHandler<AlwaysOnVpnStateBase> StateChanged;
        
        void TurnOn(bool isForced);
        
        void TurnOff(bool isForced);

        void Stop();

        AlwaysOnVpnStateBase GetCurrentState();
        
        void ResetTemporaryOffDenyIntervals();

        void TemporaryTurnOff();
    }
}
