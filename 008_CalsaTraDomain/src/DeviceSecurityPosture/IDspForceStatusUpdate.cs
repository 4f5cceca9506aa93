using System.Threading.Tasks;

namespace CalsaTra.Domain.DeviceSecurityPosture
{
    public interface IDspForceStatusUpdate
    {
        Task ForceRefresh();
    }
}
