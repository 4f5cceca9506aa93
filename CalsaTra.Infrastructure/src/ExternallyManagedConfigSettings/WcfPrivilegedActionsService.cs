/*
 * Lets the domain's protected-files port delete the externally managed configuration by sending
 * the request over a one-way channel to "CalsaTra/PrivilegedActionsService".
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Events;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.PrivilegedActions;

namespace CalsaTra.Infrastructure.ExternallyManagedConfigSettings
{
    public class WcfPrivilegedActionsService : ServiceChannelOneWay<IPrivilegedActionsService>, FileExternallyManagedConfig.IProtectedFiles
    {
        public WcfPrivilegedActionsService(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            ServiceChannelBase.ISharedDelayQueue sharedDelayQueue)
            : base(events, log, channelFactory, @"CalsaTra/PrivilegedActionsService", sharedDelayQueue)
        {
        }

        public Task DeleteExternallyManagedConfig()
        {
            // The task comes from the base class Invoke, so how a channel failure shows up is
            // decided there, not here.
            return Invoke(c => { c.DeleteExternallyManagedConfig(); });
        }
    }
}
