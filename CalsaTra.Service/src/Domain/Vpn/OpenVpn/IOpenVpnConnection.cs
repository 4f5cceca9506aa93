using CalsaTra.ServiceContracts.Vpn.Models;

namespace CalsaTra.Service.Domain.Vpn.OpenVpn
{
    /// <summary>
    /// OpenVPN connection; every event is paired with the Windows user who initiated it.
    /// </summary>
    public interface IOpenVpnConnection : IVpnConnectionBase<OpenVpnConnectionConfig, OpenVpnError>
    {
    }

    public partial class OpenVpnConnection
    {
        public interface IOpenVpnConnectionAdapter : IVpnConnectionAdapterBase<OpenVpnConnectionConfig, OpenVpnError>
        {
        }
    }
}
