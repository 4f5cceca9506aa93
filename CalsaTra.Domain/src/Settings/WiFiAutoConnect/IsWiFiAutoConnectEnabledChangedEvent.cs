/*
 * Change event for the Wi-Fi auto-connect flag, which carries its value, whether it was forced and
 * whether it was fetched online.
 */
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.WiFiAutoConnect
{
    public class IsWiFiAutoConnectEnabledChangedEvent : ForceableSettingChangedEvent<bool>
    {
        public IsWiFiAutoConnectEnabledChangedEvent(Option<bool> newValue, bool isForced, bool isFetchedOnline) : base(
            newValue, isForced, isFetchedOnline)
        {
        }
    }
}
