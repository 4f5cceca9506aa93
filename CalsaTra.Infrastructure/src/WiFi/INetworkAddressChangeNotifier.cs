/*
 * Exposes a single NetworkAddressChanged event with the standard EventHandler signature for
 * subscribers.
 */
using System;

namespace CalsaTra.Infrastructure.WiFi
{
    public interface INetworkAddressChangeNotifier
    {
        event EventHandler NetworkAddressChanged;
    }
}
