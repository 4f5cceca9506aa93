/*
 * Contract for checking for updates, starting an update and re-raising the update-available event.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Updates
{
    public interface IUpdates
    {
        void RepeatUpdateAvailableEvent();
        Task StartUpdate();
        Task CheckForUpdate();
    }
}
