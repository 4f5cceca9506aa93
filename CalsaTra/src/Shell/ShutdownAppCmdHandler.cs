/*
 * Handles the shutdown command from the event bus by calling IShutdown. It passes its own name so
 * the shutdown log records who asked.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Shutdown;
using DalnoTro.Utils;

namespace CalsaTra.Shell
{
    /// <summary>
    /// Closes the app when the service asks for it.
    /// </summary>
    public class ShutdownAppCmdHandler : IListen<ShutdownAppCmd>
    {
        private readonly IShutdown _shutdown;

        public ShutdownAppCmdHandler(IShutdown shutdown)
        {
            _shutdown = shutdown;
        }

        public Task Handle(ShutdownAppCmd e)
        {
            return SyncTask.Run(() => _shutdown.Shutdown(nameof(ShutdownAppCmdHandler)));
        }
    }
}
