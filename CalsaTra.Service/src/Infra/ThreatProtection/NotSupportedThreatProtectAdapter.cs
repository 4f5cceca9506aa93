/*
 * Implements both threat-protect adapter interfaces on a platform where the feature cannot run.
 * Enabling only logs a warning and disabling does nothing, so callers can hold one object for both
 * roles.
 */
using System;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.ThreatProtection.Models;

namespace CalsaTra.Service.Infra.ThreatProtection
{
    public class NotSupportedThreatProtectAdapter :
        CalsaTra.Service.Domain.ThreatProtection.ThreatProtect.IThreatProtectAdapter,
        CalsaTra.Service.Domain.ThreatProtection.ThreatProtectReporting.IThreatProtectAdapter
    {
        private readonly ILog _log;

        public event EventHandler<(DownloadInfo, bool)> FileScanned;
        public event EventHandler<ulong> TokenError;

        public NotSupportedThreatProtectAdapter(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// The token and config are ignored; each call logs one warning and enables nothing.
        /// </summary>
        public void Reenable(string token, ThreatProtectConfig config)
        {
            _log.Warn("Download protect was enabled, but app runs on not supported architecture.");
        }

        public void Disable()
        {
        }
    }
}
