using System.Threading.Tasks;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.KillSwitch.KillSwitch;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.ServiceChannel;
using CalsaTra.ServiceContracts.KillSwitch;

namespace CalsaTra.Infrastructure.KillSwitch;

/// <summary>
/// Sends kill switch commands over the one-way channel "CalsaTra/KillSwitchService". Each call
/// returns the task from the base channel's Invoke, so channel failures reach the caller through
/// it.
/// </summary>
public class WcfKillSwitchAdapter(
    IEvents events,
    ILog log,
    IInprocChannelFactory channelFactory,
    ServiceChannelBase.ISharedDelayQueue sharedDelayQueue)
    : ServiceChannelOneWay<IKillSwitchService>(
            events,
            log,
            channelFactory,
            "CalsaTra/KillSwitchService",
            sharedDelayQueue),
        IKillSwitchAdapter
{
    public Task BlockNonVpnTraffic()
    {
        return Invoke(c => c.BlockNonVpnTraffic());
    }

    public Task StopBlockingTraffic()
    {
        return Invoke(c => c.StopBlockingTraffic());
    }
}
