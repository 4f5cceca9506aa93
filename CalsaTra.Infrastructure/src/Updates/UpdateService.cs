/*
 * Sends update commands over a service channel and relays the service's update notifications as
 * .NET events. Commands go through the base class's Invoke. The service calls back into
 * OnUpdateReady and OnUpdateStarted, which raise UpdateReady, with the contract UpdateInfo mapped
 * to the domain type, and UpdateStarted.
 */
namespace CalsaTra.Infrastructure.Updates
{
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using CalsaTra.Common.Domain.Log;
    using CalsaTra.Common.Domain.Events;
    using CalsaTra.Infrastructure.ServiceChannel;
    using CalsaTra.ServiceContracts.Update;
    using CalsaTra.ServiceContracts.Update.Models;

    /// <summary>
    /// Callbacks run on WCF threads rather than on a captured synchronization context.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class UpdateService : ServiceChannelWithCallback<IUpdateService>, IUpdateEventsCallback, Domain.Updates.IUpdateService
    {
        public UpdateService(IEvents events, ILog log, IInprocChannelFactory channelFactory, ISharedDelayQueue sharedDelayQueue)
            : base(events, log, channelFactory, "CalsaTra/UpdateService", sharedDelayQueue)
        {
        }

        public event EventHandler<Domain.Updates.UpdateInfo> UpdateReady;

        public event EventHandler UpdateStarted;

        public Task RegisterCallback()
        {
            // The action is empty, so no service operation is called; any effect comes from
            // Invoke's own handling of the channel.
            return Invoke(c => { });
        }

        public Task StartUpdate()
        {
            return Invoke(c => c.StartUpdate());
        }

        public Task ApplyOrgSettings(bool isUpdateEnabled, bool isForcedAfterMaxTimeout)
        {
            // The two flags are packed into the contract's OrgUpdateSettings object for a single
            // call.
            return Invoke(c => c.ApplyOrgSettings(
                new OrgUpdateSettings
                {
                    IsUpdateEnabled = isUpdateEnabled,
                    IsForcedAfterMaxTimeout = isForcedAfterMaxTimeout
                }));
        }

        public void OnUpdateReady(UpdateInfo updateInfo)
        {
            UpdateReady?.Invoke(this, Map(updateInfo));
        }

        public void OnUpdateStarted()
        {
            UpdateStarted?.Invoke(this, EventArgs.Empty);
        }

        private Domain.Updates.UpdateInfo Map(UpdateInfo updateInfo)
        {
            // Only Title and WillBeForcedIn are copied into the domain type.
            return new Domain.Updates.UpdateInfo(updateInfo.Title, updateInfo.WillBeForcedIn);
        }
    }
}
