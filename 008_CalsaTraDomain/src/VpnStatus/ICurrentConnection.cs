using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.VpnStatus
{
    public interface ICurrentConnection
    {
        bool IsActive { get; }
        ConnectionAttemptInfo ActiveInfo { get; }
        Option<Gateway> ActiveGateway { get; }
    }
}
