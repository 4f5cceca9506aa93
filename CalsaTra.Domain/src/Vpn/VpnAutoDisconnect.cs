/*
 * Disconnects the VPN on either app shutdown or user logout, returning the disconnect task from
 * Handle so the caller can await it.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AppLifeCycle;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Vpn
{
    public class VpnAutoDisconnect : IListen<AppIsShuttingDownEvent>, IListen<UserLoggedOutEvent>
    {
        private readonly IVpn _vpn;

        public VpnAutoDisconnect(IVpn vpn)
        {
            _vpn = vpn;
        }

        public Task Handle(AppIsShuttingDownEvent a)
        {
            return _vpn.Disconnect();
        }

        public Task Handle(UserLoggedOutEvent a)
        {
            return _vpn.Disconnect();
        }
    }
}
