/*
 * Client for the update service over a duplex named-pipe channel. Commands go through the base
 * retrying Invoke. The service's update callbacks are relayed as the UpdateReady and UpdateStarted
 * events, after mapping contract models to domain models.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Updates;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.Update;
using CalsaTra.ServiceContracts.Update.Models;
using ServiceChannel_SharedDelayQueue = CalsaTra.Infrastructure.ServiceChannel.ServiceChannelBase.ISharedDelayQueue;

namespace CalsaTra.Infrastructure.Updates
{
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class WcfUpdatesAdapter :
        ServiceChannelWithCallback<ServiceContracts.Update.IUpdateService>,
        IUpdateEventsCallback,
        Domain.Updates.Updates.IUpdateAdapter
    {
        public WcfUpdatesAdapter(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            ServiceChannel_SharedDelayQueue sharedDelayQueue
        ) : base(events, log, channelFactory, "CalsaTra/UpdateService", sharedDelayQueue)
        {
        }

        public event EventHandler<Domain.Updates.UpdateInfo> UpdateReady;
        public event EventHandler UpdateStarted;

        /// <summary>
        /// The empty delegate makes no service call of its own. Running it through Invoke forces
        /// CreateOrGetChannel, which registers the callback if there is no healthy channel yet, and
        /// the base class retries until that succeeds.
        /// </summary>
        public Task RegisterCallback()
        {
            return Invoke(delegate { });
        }

        public Task StartUpdate()
        {
            return Invoke(proxy => proxy.StartUpdate());
        }

        public Task ApplyOrgSettings(bool isUpdateEnabled, bool isForcedAfterMaxTimeout)
        {
            return Invoke(proxy => proxy.ApplyOrgSettings(new OrgUpdateSettings
            {
                IsUpdateEnabled = isUpdateEnabled,
                IsForcedAfterMaxTimeout = isForcedAfterMaxTimeout
            }));
        }

        /// <summary>
        /// Called by the service through the callback contract. Because of the CallbackBehavior
        /// setting, it is not marshaled to a synchronization context.
        /// </summary>
        public void OnUpdateReady(ServiceContracts.Update.Models.UpdateInfo updateInfo)
        {
            UpdateReady?.Invoke(this, Map(updateInfo));
        }

        public void OnUpdateStarted()
        {
            UpdateStarted?.Invoke(this, EventArgs.Empty);
        }

        private Domain.Updates.UpdateInfo Map(ServiceContracts.Update.Models.UpdateInfo updateInfo)
        {
            // Only Title and WillBeForcedIn are carried over to the domain model.
            return new Domain.Updates.UpdateInfo(updateInfo.Title, updateInfo.WillBeForcedIn);
        }
    }
}
