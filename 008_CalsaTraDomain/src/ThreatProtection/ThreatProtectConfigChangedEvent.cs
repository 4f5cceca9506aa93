using CalsaTra.Domain.ThreatProtection.Models;

namespace CalsaTra.Domain.ThreatProtection
{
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
