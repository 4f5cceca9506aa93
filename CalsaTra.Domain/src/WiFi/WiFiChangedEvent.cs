/*
 * Event carrying the current Wi-Fi network as an Option, which may be None.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.WiFi
{
    public class WiFiChangedEvent
    {
        public WiFiChangedEvent(Option<WiFiNetwork> network)
        {
            Network = network;
        }

        public Option<WiFiNetwork> Network { get; }
    }
}
