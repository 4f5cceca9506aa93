using System.Threading.Tasks;

namespace CalsaTra.Domain.KillSwitch
{
    public interface IKillSwitch
    {
        Task Enable();
        Task Disable();
    }
}
