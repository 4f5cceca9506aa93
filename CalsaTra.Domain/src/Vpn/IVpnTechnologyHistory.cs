using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Recently used VPN technologies, oldest first, trimmed to a given size.
    /// </summary>
    public interface IVpnTechnologyHistory
    {
        List<VpnTechnology> Technologies { get; }
        Task AddToHistory(VpnTechnology vpnTechnology, int maxHistorySize);
    }
}
