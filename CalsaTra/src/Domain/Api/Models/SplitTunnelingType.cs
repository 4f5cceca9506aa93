/*
 * Split tunneling mode with implicit values: Include is 0 and Exclude is 1.
 */
namespace CalsaTra.Domain.Api.Models
{
    public enum SplitTunnelingType
    {
        Include,
        Exclude
    }
}
