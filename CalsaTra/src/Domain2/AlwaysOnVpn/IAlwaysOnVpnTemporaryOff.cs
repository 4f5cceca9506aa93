/*
 * Starts a temporary turn-off of always-on VPN; the widget view model forwards TemporaryTurnOff to
 * Start.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.AlwaysOnVpn
{
    public interface IAlwaysOnVpnTemporaryOff
    {
        Task Start();
    }
}
