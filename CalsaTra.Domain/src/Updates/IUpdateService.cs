/*
 * Contract to register an update callback, start an update and apply org settings, plus events for
 * when an update is ready or has started.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Updates
{
    public interface IUpdateService
    {
        Task RegisterCallback();

        Task StartUpdate();
        
        Task ApplyOrgSettings(bool isUpdateEnabled, bool isForcedAfterMaxTimeout);

        event EventHandler<UpdateInfo> UpdateReady;

        event EventHandler UpdateStarted;
    }
}
