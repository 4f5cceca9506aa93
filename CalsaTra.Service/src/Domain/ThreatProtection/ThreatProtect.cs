/*
 * Puts a lower-level Threat Protection adapter behind the domain adapter contract. Reenable turns
 * the secure token into a plain string and packs the URL and both flags into a
 * ThreatProtectConfig. Disable switches protection off, and the shutdown hook Act calls Disable.
 * Token errors raised by the adapter are only logged, with their numeric id.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Encryption;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.ThreatProtection;
using CalsaTra.Service.Domain.ThreatProtection.Models;
using DalnoTro.Utils;

namespace CalsaTra.Service.Domain.ThreatProtection
{
    public class ThreatProtect : CalsaTra.Domain.ThreatProtection.ThreatProtect.IThreatProtectAdapter, IActOnShutDown
    {
        private readonly ILog _log;
        /// <summary>
        /// This is the nested ThreatProtect.IThreatProtectAdapter declared below, not the domain
        /// interface this class implements.
        /// </summary>
        private readonly ThreatProtect.IThreatProtectAdapter _threatProtectAdapter;

        public ThreatProtect(ILog log, ThreatProtect.IThreatProtectAdapter threatProtectAdapter)
        {
            _log = log;
            _threatProtectAdapter = threatProtectAdapter;
            _threatProtectAdapter.TokenError += OnTokenError;
        }

        /// <summary>
        /// Contract for the lower-level adapter that this class drives. TokenError reports a
        /// numeric error id.
        /// </summary>
        public interface IThreatProtectAdapter
        {
            event EventHandler<ulong> TokenError;

            void Reenable(string token, ThreatProtectConfig config);

            void Disable();
        }

        public Task Reenable(
            B2BSecureString token,
            Uri tpUrl,
            bool isMachineLearningEnabled,
            bool isDeepScanEnabled)
        {
            // The token becomes a plain string only when the queued call runs, just before it is
            // handed to the adapter.
            return SyncTask.Run(() => _threatProtectAdapter.Reenable(
                token.ToInsecureString(),
                new ThreatProtectConfig(
                    tpUrl,
                    isMachineLearningEnabled,
                    isDeepScanEnabled)));
        }

        public Task Disable()
        {
            return SyncTask.Run(_threatProtectAdapter.Disable);
        }

        public Task Act()
        {
            return Disable();
        }

        private void OnTokenError(object _, ulong errorId)
        {
            _log.Error($"Got invalid token error. ErrorId {errorId}", null);
        }
    }
}
