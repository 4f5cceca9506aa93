using System.Threading.Tasks;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Connects to a gateway by id, and disconnects.
    /// </summary>
    public interface IVpn
    {
        Task Connect(string gatewayId);
        Task Disconnect();
    }
}
