using System;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Vpn
{
    public interface IVpnStateChangePublisher
    {
        event EventHandler<VpnStateEventArgs> StateChanged;
    }
}
