/*
 * Split tunnelling type with its CIDR list; the array has no default, so it stays null until set.
 */
namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    public class SplitTunnelingConfig
    {
        public SplitTunnelingType Type { get; set; }
        public Cidr[] Cidrs { get; set; }
    }
}
