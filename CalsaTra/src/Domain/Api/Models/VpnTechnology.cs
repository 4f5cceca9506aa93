/*
 * UDP is 1 both here and in VpnProtocolSettingSelection, but TCP is 0 here and 2 there.
 */
namespace CalsaTra.Domain.Api.Models
{
    public enum VpnTechnology
    {
        Unknown = -1,
        OpenTcp = 0,
        OpenUdp = 1,
        ValsaLia = 2
    }
}
