using System.Threading.Tasks;

namespace CalsaTra.Domain.KillSwitch
{
    /// <summary>
    /// Turns the kill switch on and off.
    /// </summary>
    public interface IKillSwitch
    {
        Task Enable();
        Task Disable();
    }
}
