using System.Net;

namespace CalsaTra.Domain2.Vpn.Events
{
    /// <summary>
    /// LocalIp is null when no local tunnel address is known.
    /// </summary>
    public class LocalVpnIpChangedEvent
    {
        public LocalVpnIpChangedEvent(IPAddress localIp)
        {
            LocalIp = localIp;
        }

        public IPAddress LocalIp { get; }
    }
}
