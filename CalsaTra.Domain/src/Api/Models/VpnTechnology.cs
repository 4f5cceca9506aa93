namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// VPN protocols a connection can use.
    /// </summary>
    public enum VpnTechnology
    {
        /// <summary>
        /// Unknown is -1, so default(VpnTechnology) is OpenTcp, not Unknown.
        /// </summary>
        Unknown = -1,
        OpenTcp = 0,
        OpenUdp = 1,
        ValsaLia = 2
    }
}
