/*
 * Unknown is 3 here, whereas VpnProtocolSettingSelection uses -1 for Unknown.
 */
namespace CalsaTra.Domain2.Vpn.Models
{
    public enum VpnTechnology
    {
        OpenTcp = 0,
        OpenUdp = 1,
        ValsaLia = 2,
        Unknown = 3
    }
}
