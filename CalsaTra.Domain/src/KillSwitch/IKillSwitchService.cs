/*
 * Contract to block all traffic outside the VPN, or to stop blocking.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.KillSwitch
{
    public interface IKillSwitchService
    {
        Task StopBlockingTraffic();
        Task BlockNonVpnTraffic();
    }
}
