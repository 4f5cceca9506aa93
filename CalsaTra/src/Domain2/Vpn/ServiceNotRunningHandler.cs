using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Service;
using CalsaTra.Domain2.Vpn.Events;
using CalsaTra.Domain2.Vpn.Models;
using DalnoTro.Utils;

namespace CalsaTra.Domain2.Vpn
{
    /// <summary>
    /// A service that is not running holds no VPN connection, so the app shows the VPN as
    /// disconnected until the service reports its state again.
    /// </summary>
    public class ServiceNotRunningHandler : IListen<ServiceFailureEvent>
    {
        private readonly IEvents _events;

        public ServiceNotRunningHandler(IEvents events)
        {
            _events = events;
        }

        public Task Handle(ServiceFailureEvent e)
        {
            return SyncTask.Run(() =>
            {
                if (!e.IsServiceRunning)
                {
                    _events.PublishAndForget(new VpnStateChangedEvent(VpnState.Disconnected, Option<ConnectionInfo>.None));
                }
            });
        }
    }
}
