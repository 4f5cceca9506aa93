/*
 * Immutable bundle of the Threat Protection base address and two feature flags.
 * ThreatProtect.Reenable builds one and hands it to the adapter together with the token.
 */
using System;

namespace CalsaTra.Service.Domain.ThreatProtection.Models
{
    public class ThreatProtectConfig
    {
        public ThreatProtectConfig(
            Uri tpBaseAddress,
            bool isMachineLearningEnabled,
            bool isDeepScanEnabled)
        {
            TpBaseAddress = tpBaseAddress;
            IsMachineLearningEnabled = isMachineLearningEnabled;
            IsDeepScanEnabled = isDeepScanEnabled;
        }

        public Uri TpBaseAddress { get; }
        public bool IsMachineLearningEnabled { get; }
        public bool IsDeepScanEnabled { get; }
    }
}
