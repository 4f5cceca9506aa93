/*
 * Gateway kinds, Shared 0 and Private 1, with the same values as Api.Models.GatewayType.
 */
namespace CalsaTra.Domain2.Gateways
{
    public enum GatewayType
    {
        Shared = 0,
        Private = 1
    }
}
