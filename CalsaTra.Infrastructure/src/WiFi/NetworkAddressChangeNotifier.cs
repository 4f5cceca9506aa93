/*
 * Re-raises the system's NetworkChange.NetworkAddressChanged as this object's
 * NetworkAddressChanged event, with itself as sender and empty arguments.
 */
using System;
using System.Net.NetworkInformation;

namespace CalsaTra.Infrastructure.WiFi
{
    public class NetworkAddressChangeNotifier : INetworkAddressChangeNotifier
    {
        public NetworkAddressChangeNotifier()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) => NetworkAddressChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? NetworkAddressChanged;
    }
}
