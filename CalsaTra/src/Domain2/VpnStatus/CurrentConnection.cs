using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Vpn.Events;
using CalsaTra.Domain2.Vpn.Models;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Domain2.VpnStatus;

/// <summary>
/// Follows the VPN state the service reports. Active means a connection attempt is known, which
/// covers Connecting as well as Connected.
/// </summary>
public class CurrentConnection : ICurrentConnection, IListen<VpnStateChangedEvent>
{
    public bool IsActive { get; private set; }

    public Task Handle(VpnStateChangedEvent e)
    {
        return Run(() => IsActive = e.State != VpnState.Disconnected && e.ConnectionInfo.HasValue);
    }
}
