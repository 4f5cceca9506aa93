using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn
{
    public interface IVpnTechnologyHistory
    {
        List<VpnTechnology> Technologies { get; }
        Task AddToHistory(VpnTechnology vpnTechnology, int maxHistorySize);
    }
}
