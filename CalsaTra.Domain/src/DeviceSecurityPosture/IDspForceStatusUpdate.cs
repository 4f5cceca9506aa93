using System.Threading.Tasks;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    /// <summary>
    /// Refreshes the posture rules and then sends the check results.
    /// </summary>
    public interface IDspForceStatusUpdate
    {
        Task ForceRefresh();
    }
}
