/*
 * Update contract: re-raise the update-available event, or start an update asynchronously.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.Updates
{
    public interface IUpdates
    {
        void RepeatUpdateAvailableEvent();

        Task StartUpdate();
    }
}
