/*
 * Split tunneling modes: Include, Exclude, and Unknown as -1.
 */
namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    public enum SplitTunnelingType
    {
        Unknown = -1,
        Include = 0,
        Exclude = 1
    }
}
