using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Vpn.ServiceMessages
{
    /// <summary>
    /// Unknown is last (3) here, and ValsaLia is 2, unlike VpnProtocolSettingSelection.
    /// </summary>
    public enum VpnTechnology
    {
        OpenTcp = 0,
        OpenUdp = 1,
        ValsaLia = 2,
        Unknown = 3
    }
}
