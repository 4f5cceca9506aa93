using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.TrustedNetworks
{
    /// <summary>
    /// Adds and removes trusted Wi-Fi networks by SSID.
    /// </summary>
    public interface ITrustedNetworksSetting
    {
        Task Add(string ssid, bool isForcedLocally = false);
        Task Remove(string ssid, bool isForcedLocally = false);
        Task RemoveForcedLocallyFlag();
    }
}
