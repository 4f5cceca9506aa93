/*
 * Immutable event carrying a SupportabilityLevel. AppVersioning both publishes and handles it.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.AppVersioning
{
    public class AppSupportabilityInfoChangedEvent
    {
        public AppSupportabilityInfoChangedEvent(SupportabilityLevel level)
        {
            Level = level;
        }

        public SupportabilityLevel Level { get; }
    }
}
