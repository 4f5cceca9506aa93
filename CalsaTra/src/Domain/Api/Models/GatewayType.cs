/*
 * Gateway kinds with explicit values: Shared is 0 and Private is 1.
 */
namespace CalsaTra.Domain.Api.Models
{
    public enum GatewayType
    {
        Shared = 0,
        Private = 1
    }
}
