/*
 * Change event for trusted networks carrying a TrustedNetworksInfo; the forced and fetched-online
 * flags default to false when omitted.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.TrustedNetworks
{
    public class AutoConnectTrustedNetworksChangedEvent : ForceableSettingChangedEvent<TrustedNetworksInfo>
    {
        public AutoConnectTrustedNetworksChangedEvent(
            Option<TrustedNetworksInfo> trustedNetworks,
            bool isForced = false,
            bool isFetchedOnline = false)
            : base(trustedNetworks, isForced, isFetchedOnline)
        {
        }
    }
}
