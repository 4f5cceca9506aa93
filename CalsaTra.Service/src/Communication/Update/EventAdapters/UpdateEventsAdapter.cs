using System;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Service.Communication.ServiceEvents;
using CalsaTra.Service.Domain.Update;
using CalsaTra.ServiceContracts.Update.ServiceMessages;
using ContractsUpdateInfo = CalsaTra.ServiceContracts.Update.Models.UpdateInfo;
using DomainUpdateInfo = CalsaTra.Service.Domain.Update.Models.UpdateInfo;

namespace CalsaTra.Service.Communication.Update.EventAdapters
{
    /// <summary>
    /// Forwards the update events of the service to the app. The events are plain .NET events, so
    /// the adapter subscribes once when it is built at start.
    /// </summary>
    public class UpdateEventsAdapter : ServiceMessageAdapterBase, INeedToBeResolved
    {
        public UpdateEventsAdapter(IUpdates updates, IMessagingClient messagingClient) : base(messagingClient)
        {
            updates.UpdateReady += (_, e) => Send(new UpdateReadyEvent { UpdateInfo = Map(e) });
            updates.UpdateReadyOnRequest += (_, e) => Send(new UpdateReadyOnRequestEvent { UpdateInfo = Map(e) });
            updates.UpdateStarted += (_, _) => Send(new UpdateStartedEvent());
            updates.NoUpdates += (_, _) => Send(new NoUpdatesEvent());
            updates.UpdateFailed += (_, _) => Send(new UpdateFailedEvent());
        }

        /// <summary>
        /// Only the title and the time until the update is forced cross to the app; the time is
        /// null when the update is not forced.
        /// </summary>
        private static ContractsUpdateInfo Map((DomainUpdateInfo Info, TimeSpan? ReadyTime) e) => new ContractsUpdateInfo
        {
            Title = e.Info.Title,
            WillBeForcedIn = e.ReadyTime
        };
    }
}
