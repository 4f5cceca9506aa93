/*
 * Declares a synchronous contract whose Read call returns one WiFiNetwork value.
 */
using CalsaTra.Domain.WiFi;

namespace CalsaTra.Infrastructure.WiFi
{
    public interface IWifiSnapshotReader
    {
        WiFiNetwork Read();
    }
}
