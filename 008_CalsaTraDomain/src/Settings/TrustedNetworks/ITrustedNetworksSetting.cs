using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.TrustedNetworks
{
    public interface ITrustedNetworksSetting
    {
        Task Add(string ssid, bool isForcedLocally = false);
        Task Remove(string ssid, bool isForcedLocally = false);
        Task RemoveForcedLocallyFlag();
    }
}
