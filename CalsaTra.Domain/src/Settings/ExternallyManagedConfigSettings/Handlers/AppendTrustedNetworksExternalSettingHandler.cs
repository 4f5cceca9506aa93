/*
 * Handles the external key "AppendTrustedNetworks" by adding each SSID the base class passes in to
 * the trusted networks setting, with the forced flag passed through.
 */
using System.Threading.Tasks;
using CalsaTra.Domain.Settings.TrustedNetworks;

namespace CalsaTra.Domain.Settings.ExternallyManagedConfigSettings.Handlers
{
    public class AppendTrustedNetworksExternalSettingHandler : TrustedNetworksExternalSettingHandlerBase
    {
        public AppendTrustedNetworksExternalSettingHandler(ITrustedNetworksSetting trustedNetworksSetting)
            : base(trustedNetworksSetting)
        {
        }

        public override string SettingKey => "AppendTrustedNetworks";

        /// <summary>
        /// TrustedNetworksSetting.Add leaves the list unchanged for an SSID that is already
        /// present, so repeated reads do not create duplicates.
        /// </summary>
        protected override Task TrustedNetworksAction(string ssid, bool isForced)
        {
            return TrustedNetworksSetting.Add(ssid, isForced);
        }
    }
}
