/*
 * Event carrying the new supportability level, set once at construction.
 */
namespace CalsaTra.Domain2.AppVersioning;

public class AppSupportabilityInfoChangedEvent
{
    public AppSupportabilityInfoChangedEvent(SupportabilityLevel level)
    {
        Level = level;
    }

    public SupportabilityLevel Level { get; }
}
