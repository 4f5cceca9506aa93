using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Walks the protocols to try for a connection, preferred one first.
    /// </summary>
    public interface IVpnProtocolChooser
    {
        Task<IVpnProtocolChooser> EnsureSettingsLoadedBeforeReset();
        bool IsPreferredProtocol();
        VpnTechnology MoveToNext();
        void Reset(IEnumerable<VpnTechnology> available);
        bool TryUpdateSilently(IEnumerable<VpnTechnology> available, VpnTechnology current);
    }
}
