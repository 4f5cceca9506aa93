/*
 * Routes blocking of non-VPN traffic, with a list of allowed apps, and lifting of that block
 * through a kill-switch manager via one helper. The helper logs each call with the name of the
 * calling method. If the manager throws a FirewallException, the helper logs it and rethrows it as
 * a WCF fault, adding the native error code when the inner exception is a Win32Exception. Any
 * other exception passes through unchanged.
 */
using DalnoTro.KillSwitchSdk;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace CalsaTra.Service.Firewall
{
    public class FirewallAdapter : IFirewallAdapter
    {
        private readonly KillSwitchManager _killSwitchManager;
        private readonly List<string> _whiteListedApps;
        private readonly ILog _log;

        public FirewallAdapter(KillSwitchManager killSwitchManager, List<string> whiteListedApps, ILog log)
        {
            _killSwitchManager = killSwitchManager;
            _whiteListedApps = whiteListedApps;
            _log = log;
        }

        /// <summary>
        /// Passes the whitelist reference given at construction, so later changes the caller makes
        /// to that list are seen here.
        /// </summary>
        public void BlockNonVpnTraffic()
            => SafeKillSwitchManagerAction(ksm => ksm.BlockNonVpnTraffic(_whiteListedApps));

        public void StopBlockingTraffic()
            => SafeKillSwitchManagerAction(ksm => ksm.StopBlockingTraffic());

        /// <summary>
        /// CallerMemberName fills methodForLog with the public caller's name, e.g.
        /// "StopBlockingTraffic", so log lines show which operation ran or failed.
        /// </summary>
        private void SafeKillSwitchManagerAction(Action<KillSwitchManager> action, [CallerMemberName] string methodForLog = null)
        {
            try
            {
                _log.Info($"Calling {nameof(KillSwitchManager)} from {methodForLog}");
                action(_killSwitchManager);
            }
            catch (FirewallException exception)
            {
                _log.Error($"{nameof(KillSwitchManager)} from {methodForLog} failed", exception);
                ThrowServiceFaultException(exception);
            }
        }

        private static void ThrowServiceFaultException(FirewallException ex)
        {
            var details = new KillSwitchExceptionDetails { InnerExceptionDetails = new ExceptionDetail(ex) };

            // Only a Win32Exception inner exception supplies an error code; otherwise
            // Win32ErrorCode is left unset.
            if (ex.InnerException is System.ComponentModel.Win32Exception win32Exception)
            {
                details.Win32ErrorCode = win32Exception.NativeErrorCode;
            }

            throw new FaultException<KillSwitchExceptionDetails>(details, new FaultReason(ex.Message));
        }
    }
}
