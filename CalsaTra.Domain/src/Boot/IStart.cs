using System.Threading.Tasks;

namespace CalsaTra.Domain.Boot
{
    /// <summary>
    /// Runs once the service's components are initialised.
    /// </summary>
    public interface IStart
    {
        Task Start();
    }
}
