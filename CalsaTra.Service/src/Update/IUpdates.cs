/*
 * Declares an async-initialized update component that takes organization update settings, raises
 * events when an update is ready or started, and accepts calls to start the update and to report
 * whether listeners exist.
 */
using System;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Service.Update.Models;

namespace CalsaTra.Service.Update
{
    public interface IUpdates : IInitAsync
    {
        void ApplyOrgSettings(OrgUpdateSettings settings);
        /// <summary>
        /// The tuple carries the update details and an optional, nullable time remaining before
        /// installation.
        /// </summary>
        event EventHandler<(UpdateInfo updateInfo, TimeSpan? TimeUntilInstall)> UpdateReady;
        event EventHandler UpdateStarted;
        void StartUpdate();
        void SetHaveListeners(bool haveListeners);
    }
}
