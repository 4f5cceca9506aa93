using System.Threading.Tasks;

namespace CalsaTra.Domain.Vpn
{
    public interface IVpn
    {
        Task Connect(string gatewayId);
        Task Disconnect();
    }
}
