/*
 * Translates each change of the always-on VPN setting into a call on the always-on VPN service. A
 * true new value turns it on and false turns it off, and the event's forced flag is passed through
 * unchanged.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Settings.AlwaysOnVpn;

namespace CalsaTra.Domain.AlwaysOnVpn
{
    public class AlwaysOnVpnHandler : IListen<AlwaysOnVpnEnabledChangedEvent>
    {
        private readonly IAlwaysOnVpnService _alwaysOnVpnService;

        public AlwaysOnVpnHandler(IAlwaysOnVpnService alwaysOnVpnService)
        {
            _alwaysOnVpnService = alwaysOnVpnService;
        }
        
        public async Task Handle(AlwaysOnVpnEnabledChangedEvent e)
        {
            if (e.NewValue)
            {
                await _alwaysOnVpnService.TurnOn(e.IsForced);
            }
            else
            {
                await _alwaysOnVpnService.TurnOff(e.IsForced);
            }
        }
    }
}
