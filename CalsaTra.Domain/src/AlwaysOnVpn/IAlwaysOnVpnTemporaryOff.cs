/*
 * Contract for starting a temporary always-on turn-off through one async call.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.AlwaysOnVpn
{
    public interface IAlwaysOnVpnTemporaryOff
    {
        Task Start();
    }
}
