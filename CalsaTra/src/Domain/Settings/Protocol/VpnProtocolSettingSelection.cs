/*
 * Protocol choice; Unknown is -1, so default(VpnProtocolSettingSelection) is Auto.
 */
namespace CalsaTra.Domain.Settings.Protocol
{
    public enum VpnProtocolSettingSelection
    {
        Unknown = -1,
        Auto = 0,
        OpenVpnUdp = 1,
        OpenVpnTcp = 2,
        ValsaLia = 3,
    }
}
