/*
 * Pushes LAN access setting changes to the service over a one-way channel at
 * "CalsaTra/LanAccessService". It does this by handling each LanAccessSettingChangedEvent from the
 * domain event system.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.Settings.LanAccess;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.LanAccess;

namespace CalsaTra.Infrastructure.LanAccess
{
    public class WcfLanAccessAdapter : ServiceChannelOneWay<ILanAccessService>,
        IListen<LanAccessSettingChangedEvent>
    {
        public WcfLanAccessAdapter(
            IEvents events,
            ILog log,
            IInprocChannelFactory channelFactory,
            ServiceChannelBase.ISharedDelayQueue sharedDelayQueue)
            : base(events, log, channelFactory, @"CalsaTra/LanAccessService", sharedDelayQueue)
        {
        }

        public Task Handle(LanAccessSettingChangedEvent e)
        {
            // An event with no new value is ignored and nothing is sent; the completed task lets
            // the event pipeline move on at once.
            if (!e.NewValue.HasValue) return Task.CompletedTask;
            return Invoke(c => c.SetIsEnabled(e.NewValue.Value));
        }
    }
}
