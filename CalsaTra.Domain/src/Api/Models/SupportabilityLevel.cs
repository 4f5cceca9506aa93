/*
 * Three support levels, Supported, Warning and Critical, with the values 0 to 2.
 */
namespace CalsaTra.Domain.Api.Models
{
    public enum SupportabilityLevel
    {
        Supported,
        Warning,
        Critical,
    }
}
