/*
 * Turns traffic blocking on or off through an adapter and reports failures as events rather than
 * exceptions. Enable and Disable both go through SafeInvoke, which awaits the adapter call. Only
 * when that call throws KillSwitchException does it publish a KillSwitchFailedEvent with the
 * exception text, which direction failed and the exception's file-not-found flag. Any other
 * exception still reaches the caller.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Exceptions;

namespace CalsaTra.Domain.KillSwitch
{
    public class KillSwitch : IKillSwitch
    {
        public interface IKillSwitchAdapter
        {
            Task StopBlockingTraffic();
            Task BlockNonVpnTraffic();
        }

        private readonly IKillSwitchAdapter _killSwitchAdapter;
        private readonly IEvents _events;

        public KillSwitch(IKillSwitchAdapter killSwitchAdapter, IEvents events)
        {
            _killSwitchAdapter = killSwitchAdapter;
            _events = events;
        }

        public Task Enable()
        {
            return SafeInvoke(() => _killSwitchAdapter.BlockNonVpnTraffic(), true);
        }

        public Task Disable()
        {
            return SafeInvoke(() => _killSwitchAdapter.StopBlockingTraffic(), false);
        }

        private async Task SafeInvoke(Func<Task> action, bool isEnable)
        {
            try
            {
                await action();
            }
            catch (KillSwitchException e)
            {
                _events.PublishAndForget(new KillSwitchFailedEvent($"KillSwitch action ended in exception: {e}", isEnable, e.IsKillSwitchFileNotFound));
            }
        }
    }
}
