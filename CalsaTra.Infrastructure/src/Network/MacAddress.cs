/*
 * Lowercases a MAC string and drops its dashes and colons, so "AA-BB" becomes "aabb"; null stays
 * null.
 */
namespace CalsaTra.Infrastructure.Network
{
    public static class MacAddress
    {
        public static string Normalize(string mac)
        {
            return mac?.Replace("-", "").Replace(":", "").Trim().ToLowerInvariant();
        }
    }
}
