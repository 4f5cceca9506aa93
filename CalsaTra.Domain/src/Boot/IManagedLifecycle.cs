using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Boot
{
    /// <summary>
    /// A component started before and stopped with the service.
    /// </summary>
    public interface IManagedLifecycle
    {
        Task StartAsync(CancellationToken cancellationToken);
        Task StopAsync(CancellationToken cancellationToken);
    }
}
