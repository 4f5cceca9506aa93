/*
 * Contract that adds or removes one SSID at a time, asynchronously, rather than replacing a whole
 * list.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain2.Settings.TrustedNetworks;

public interface ITrustedNetworksSetting
{
    Task Add(string ssid);
    Task Remove(string ssid);
}
