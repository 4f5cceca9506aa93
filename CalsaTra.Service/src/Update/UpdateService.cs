/*
 * Exposes Updates over a WCF contract, with one shared instance handling one call at a time. The
 * constructor links both directions: Updates events go out to clients through
 * UpdateEventsCallback, and changes in whether any client is registered go back into
 * Updates.SetHaveListeners, which chooses between announcing an update and installing it silently.
 * Incoming calls are wrapped in the base class LogException, and the Map methods convert between
 * contract and internal model types.
 */
using System;
using System.ServiceModel;
using JetBrains.Annotations;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;
using ContractsOrgUpdateSettings = CalsaTra.ServiceContracts.Update.Models.OrgUpdateSettings;
using InfraOrgUpdateSettings = CalsaTra.Service.Update.Models.OrgUpdateSettings;


namespace CalsaTra.Service.Update;

[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
public class UpdateService : ExceptionLoggingServiceBase, ServiceContracts.Update.IUpdateService, IServiceWithCallback
{
    private readonly IUpdates _updates;
    private readonly UpdateEventsCallback _updateEventsCallback;


    public UpdateService(
        IUpdates updates,
        ILog log,
        UpdateEventsCallback updateEventsCallback) : base(log)
    {
        _updateEventsCallback = updateEventsCallback;
        _updates = updates;

        // The TimeSpan in the event tuple is null when the update is not forced, and it is carried
        // into WillBeForcedIn unchanged.
        _updates.UpdateReady += (_, update) => _updateEventsCallback.CallOnUpdateReady(Map(update));
        _updates.UpdateStarted += (_, _) => _updateEventsCallback.CallOnUpdateStarted();
        updateEventsCallback.HasAtLeastOneListenerChanged += (_, hasAtLeastOneListener) => _updates.SetHaveListeners(hasAtLeastOneListener);
    }


    public void ApplyOrgSettings(ContractsOrgUpdateSettings settings)
    {
        LogException(() => _updates.ApplyOrgSettings(Map(settings)));
    }

    public void StartUpdate()
    {
        LogException(() => _updates.StartUpdate());
    }

    public void RegisterCallback()
    {
        LogException(() => _updateEventsCallback.Register());
    }


    [Pure]
    private static InfraOrgUpdateSettings Map(ContractsOrgUpdateSettings updateSettings)
    {
        return new()
        {
            IsUpdateEnabled = updateSettings.IsUpdateEnabled,
            IsForcedAfterMaxTimeout = updateSettings.IsForcedAfterMaxTimeout
        };
    }


    /// <summary>
    /// Only the title and the forced delay reach clients; the version and channel on the internal
    /// UpdateInfo stay in the service.
    /// </summary>
    [Pure]
    private static ServiceContracts.Update.Models.UpdateInfo Map((Models.UpdateInfo update, TimeSpan? willBeForcedIn) updateInfo)
    {
        return new()
        {
            Title = updateInfo.update.Title,
            WillBeForcedIn = updateInfo.willBeForcedIn
        };
    }
}
