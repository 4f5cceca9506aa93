/*
 * Three connection states; Disconnected is first, so it is the enum's default value.
 */
namespace CalsaTra.Domain2.Vpn.Models
{
    public enum VpnState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
