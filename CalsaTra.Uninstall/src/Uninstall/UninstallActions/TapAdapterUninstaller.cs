/*
 * Removes TAP network adapters through the SDK's OpenVpnManager, once for each of two driver
 * hardware IDs. It passes the optional log callbacks on to the manager and logs the start and end
 * time of each removal in UTC.
 */
using System;
using DalnoTro.OpenVPNNetworkSdk;

namespace CalsaTra.Uninstall.UninstallActions
{
    public class TapAdapterUninstaller : IUninstallAction
    {
        // Hardware ID of the legacy TAP driver; adapters registered under it are removed as well.
        private const string LegacyTapDriverHardwareId = "taplorberelteams";

        /// <summary>
        /// Either callback may be null; both are used with ?. here and handed unchanged to
        /// OpenVpnManager.
        /// </summary>
        private readonly Action<string> _logAction;
        private readonly Action<string, Exception> _logErrorAction;

        public TapAdapterUninstaller()
        {
        }

        public TapAdapterUninstaller(Action<string> logAction = null, Action<string, Exception> logErrorAction = null)
        {
            _logAction = logAction;
            _logErrorAction = logErrorAction;
        }

        public void Run()
        {
            // The legacy ID is processed first. An exception there ends Run before the second ID
            // is tried, and Program then moves on to the next action.
            UninstallTapAdapter(LegacyTapDriverHardwareId);
            UninstallTapAdapter("tapcalsatra");
        }

        private void UninstallTapAdapter(string tapDriverHardwareId)
        {
            // Only the hardware ID differs between the two calls; the adapter name, GUID and log
            // level are the same.
            var openvpnDriver = new OpenVpnManager<string>(new OpenVpnOptions(tapDriverHardwareId,
                "TAP-CalsaTra Windows Adapter V9", "{25e5f784-3628-4951-8434-3eac5a96fb20}",
                logLevel: 3), _logAction, _logErrorAction);

            _logAction?.Invoke($"Starting tap ({tapDriverHardwareId}) uninstall: UtcDateTime {DateTimeOffset.Now.UtcDateTime}");
            openvpnDriver.UninstallTapAdapter();
            _logAction?.Invoke($"Ending tap ({tapDriverHardwareId}) uninstall: UtcDateTime {DateTimeOffset.Now.UtcDateTime}");
        }
    }
}
