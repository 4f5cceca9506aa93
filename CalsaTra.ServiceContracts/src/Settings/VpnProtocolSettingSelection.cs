/*
 * Unknown is -1 and ValsaLia is 3, which differs from VpnTechnology's numbering.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Settings
{
    public enum VpnProtocolSettingSelection
    {
        Unknown = -1,
        Auto = 0,
        OpenVpnUdp = 1,
        OpenVpnTcp = 2,
        ValsaLia = 3
    }
}
