using CalsaTra.Service.Domain.Update.Models;
using CalsaTra.Common.Domain.Boot;
using System;

namespace CalsaTra.Service.Domain.Update
{
    public interface IUpdates : IInitAsync
    {
        /// <summary>
        /// Tries to start update with downloaded files
        /// </summary>
        void StartUpdate();

        /// <summary>
        /// Manually checks for updates
        /// </summary>
        void CheckForUpdate();

        /// <summary>
        /// ReadyTime is nullable, so an update may be ready with no ready time given.
        /// </summary>
        event EventHandler<(UpdateInfo Info, TimeSpan? ReadyTime)> UpdateReady;

        /// <summary>
        /// Same data as UpdateReady, raised when the ready update follows an explicit
        /// CheckForUpdate.
        /// </summary>
        event EventHandler<(UpdateInfo Info, TimeSpan? ReadyTime)> UpdateReadyOnRequest;

        event EventHandler UpdateStarted;
        
        /// <summary>
        /// Raised when a check finds no newer version.
        /// </summary>
        event EventHandler NoUpdates;
        
        /// <summary>
        /// Raised when an update fails to start or complete.
        /// </summary>
        event EventHandler UpdateFailed;
    }
}
