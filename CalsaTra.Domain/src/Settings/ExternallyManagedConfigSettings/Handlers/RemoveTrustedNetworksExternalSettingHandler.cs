/*
 * Handles the external key "RemoveTrustedNetworks" by removing each SSID the base class passes in
 * from the trusted networks setting, with the forced flag passed through.
 */
using CalsaTra.Domain.Settings.TrustedNetworks;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class RemoveTrustedNetworksExternalSettingHandler : TrustedNetworksExternalSettingHandlerBase
    {
        public RemoveTrustedNetworksExternalSettingHandler(ITrustedNetworksSetting trustedNetworksSetting)
            : base(trustedNetworksSetting)
        {
        }

        public override string SettingKey => "RemoveTrustedNetworks";

        protected override Task TrustedNetworksAction(string ssid, bool isForced)
        {
            // Removing an SSID that is not in the list reports no change, so the call is harmless
            // when it repeats.
            return TrustedNetworksSetting.Remove(ssid, isForced);
        }
    }
}
