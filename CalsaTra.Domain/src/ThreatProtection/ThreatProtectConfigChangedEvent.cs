using CalsaTra.Domain.ThreatProtection.Models;

namespace CalsaTra.Domain.ThreatProtection
{
    /// <summary>
    /// Carries the new threat protection configuration.
    /// </summary>
    public class ThreatProtectConfigChangedEvent
    {
        public ThreatProtectConfigChangedEvent(ThreatProtectConfig config)
        {
            Config = config;
        }

        public ThreatProtectConfig Config { get; }
    }
}
