using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Labels for VPN technologies.
    /// </summary>
    public static class VpnTechnologyExtensions
    {
        /// <summary>
        /// The same label the protocol setting of this technology has.
        /// </summary>
        public static string ToAnalyticsString(this VpnTechnology t) => t.ToVpnProtocolSettingSelection().ToAnalyticsString();
    }
}
