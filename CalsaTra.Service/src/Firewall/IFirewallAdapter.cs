/*
 * Contract for turning blocking of non-VPN traffic on and off.
 */
namespace CalsaTra.Service.Firewall
{
    public interface IFirewallAdapter
    {
        void BlockNonVpnTraffic();

        void StopBlockingTraffic();
    }
}
