/*
 * Splits a comma-separated list of network names and hands each one, trimmed of spaces and double
 * quotes, to TrustedNetworksAction, which derived classes implement. Clearing the forced-locally
 * flag goes straight to the trusted networks setting.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Settings.TrustedNetworks;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public abstract class TrustedNetworksExternalSettingHandlerBase : IExternalSettingHandler
    {
        protected readonly ITrustedNetworksSetting TrustedNetworksSetting;
        public abstract string SettingKey { get; }

        protected TrustedNetworksExternalSettingHandlerBase(
            ITrustedNetworksSetting trustedNetworksSetting)
        {
            TrustedNetworksSetting = trustedNetworksSetting;
        }

        public async Task Apply(string valueString, bool isForced)
        {
            // Names are processed in order, one at a time; ' "Home", Office ' yields Home, then
            // Office.
            var ssids = valueString.Split(',');
            foreach (var ssid in ssids) await TrustedNetworksAction(ssid.Trim().Trim('"'), isForced);
        }

        protected abstract Task TrustedNetworksAction(string ssid, bool isForced);

        public Task RemoveForcedLocallyFlag()
        {
            return TrustedNetworksSetting.RemoveForcedLocallyFlag();
        }
    }
}
