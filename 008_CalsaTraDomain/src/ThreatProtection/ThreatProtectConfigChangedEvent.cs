using CalsaTra.Domain.ThreatProtection.Models;

namespace CalsaTra.Domain.ThreatProtection
{
    /// <summary>
    /// Carries the new threat protection configuration and whether it was fetched online.
    /// </summary>
    public class ThreatProtectConfigChangedEvent
    {
        public ThreatProtectConfigChangedEvent(ThreatProtectConfig config, bool isFetchedOnline)
        {
            Config = config;
            IsFetchedOnline = isFetchedOnline;
        }

        public ThreatProtectConfig Config { get; }

        public bool IsFetchedOnline { get; }
    }
}
