/*
 * Asynchronously forces a fresh device security posture status check.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.DeviceSecurityPosture
{
    public interface IDspCheck
    {
        Task ForceDspCurrentStatusCheck();
    }
}
