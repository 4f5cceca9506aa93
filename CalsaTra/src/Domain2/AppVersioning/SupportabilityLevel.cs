/*
 * App-version support levels starting at zero, in the order Supported, Warning, Critical.
 */
namespace CalsaTra.Domain2.AppVersioning
{
    public enum SupportabilityLevel
    {
        Supported,
        Warning,
        Critical,
    }
}
