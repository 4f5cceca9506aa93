/*
 * Implements the firewall adapter by forwarding blocking calls to a KillSwitchManager.
 * BlockNonVpnTraffic passes the stored whitelisted apps and the LAN flag. Both public methods run
 * through SafeKillSwitchManagerAction, which logs the call and rethrows any failure as
 * KillSwitchException.
 */
using DalnoTro.KillSwitchSdk;
using CalsaTra.Common.Domain.Log;
using static CalsaTra.Service.Domain.Firewall.Firewall;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalsaTra.Domain.Exceptions;

namespace CalsaTra.Service.Infra.Firewall
{
    public partial class KillSwitchSdkFirewallAdapter : IFirewallAdapter
    {
        const int ERROR_FILE_NOT_FOUND = 2;

        private readonly KillSwitchManager _killSwitchManager;
        /// <summary>
        /// The caller's list reference is stored, so later changes to that list reach the next
        /// BlockNonVpnTraffic call.
        /// </summary>
        private readonly List<string> _whiteListedApps;
        private readonly ILog _log;

        public KillSwitchSdkFirewallAdapter(
            KillSwitchManager killSwitchManager,
            List<string> whiteListedApps,
            ILog log)
        {
            _killSwitchManager = killSwitchManager;
            _whiteListedApps = whiteListedApps;
            _log = log;
        }

        public void BlockNonVpnTraffic(bool isLanAccessEnabled)
        {
            // nameof gives only the member name, so the log reads
            // KillSwitchManager.BlockNonVpnTraffic.
            SafeKillSwitchManagerAction(ksm => ksm.BlockNonVpnTraffic(_whiteListedApps, isLanAccessEnabled),
                nameof(_killSwitchManager.BlockNonVpnTraffic));
        }

        public void StopBlockingTraffic()
        {
            SafeKillSwitchManagerAction(ksm => ksm.StopBlockingTraffic(), nameof(_killSwitchManager.StopBlockingTraffic));
        }

        /// <summary>
        /// Any failure of the SDK becomes a KillSwitchException, marked when its Win32 error is a
        /// missing file.
        /// </summary>
        private void SafeKillSwitchManagerAction(Action<KillSwitchManager> action, string methodForLog)
        {
            try
            {
                _log.Info($"Calling {nameof(KillSwitchManager)}.{methodForLog}");
                action(_killSwitchManager);
            }
            catch (Exception e)
            {
                // Only the exception itself and its direct inner exception are checked; an error
                // code 2 nested deeper, or no Win32Exception at all, gives false.
                var isFileNotFound = (e as Win32Exception ?? e.InnerException as Win32Exception)?.NativeErrorCode == ERROR_FILE_NOT_FOUND;
                throw new KillSwitchException($"{nameof(KillSwitchManager)}.{methodForLog} failed", e, isFileNotFound, _log.Error);
            }
        }
    }
}
