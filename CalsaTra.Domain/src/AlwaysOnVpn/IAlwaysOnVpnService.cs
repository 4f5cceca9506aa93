/*
 * Contract for turning always-on VPN on or off, reading its current state, and raising state
 * changes, plus a temporary turn-off whose deny intervals can be reset.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.AlwaysOnVpn.Events;

namespace CalsaTra.Domain.AlwaysOnVpn
{
    public interface IAlwaysOnVpnService
    {
        event EventHandler<AlwaysOnVpnStateEventBase> StateChanged;
        Task TurnOn(bool isForced);
        Task TurnOff(bool isForced);
        Task<AlwaysOnVpnStateEventBase> GetCurrentState();
        Task TemporaryTurnOff();
        Task ResetTemporaryTurnOffDenyIntervals();
    }
}
