using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.VpnStatus
{
    /// <summary>
    /// The active connection attempt and its gateway, if any.
    /// </summary>
    public interface ICurrentConnection
    {
        bool IsActive { get; }
        ConnectionAttemptInfo ActiveInfo { get; }
        Option<Gateway> ActiveGateway { get; }
    }
}
