/*
 * Contract that asynchronously connects to a given Gateway or disconnects.
 */
using CalsaTra.Domain2.Gateways;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Vpn
{
    public interface IVpn
    {
        Task Connect(Gateway gateway);
        Task Disconnect();
    }
}
