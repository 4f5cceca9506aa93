/*
 * Sends the kill switch's two commands, blocking non-VPN traffic and stopping that block, over a
 * one-way service channel. Each method returns the Task from the base class's Invoke, and the
 * shared delay queue given to the constructor is passed straight to the base.
 */
namespace CalsaTra.Infrastructure.KillSwitch
{
    using System.Threading.Tasks;
    using CalsaTra.Common.Domain.Log;
    using CalsaTra.Common.Domain.Events;
    using CalsaTra.Domain.KillSwitch;
    using CalsaTra.Infrastructure.ServiceChannel;

    public class KillSwitchService : ServiceChannelOneWay<ServiceContracts.KillSwitch.IKillSwitchService>, KillSwitch.IKillSwitchAdapter
    {
        public KillSwitchService(IEvents events, ILog log, IInprocChannelFactory channelFactory, ISharedDelayQueue sharedDelayQueue)
            : base(events, log, channelFactory, "CalsaTra/KillSwitchService", sharedDelayQueue)
        {
        }

        public Task BlockNonVpnTraffic()
        {
            return Invoke(c => c.BlockNonVpnTraffic());
        }

        public Task StopBlockingTraffic()
        {
            return Invoke(c => c.StopBlockingTraffic());
        }
    }
}
