/*
 * Maps protocol selections to VPN technologies and back, and gives the labels used for analytics.
 */
using System;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Settings.Protocol
{
    public static class VpnProtocolSettingExtensions
    {
        /// <summary>
        /// Only the three concrete protocols map to a technology, so Auto and Unknown reach the
        /// default branch.
        /// </summary>
        public static VpnTechnology ToVpnTechnology(this VpnProtocolSettingSelection s)
        {
            switch (s)
            {
                case VpnProtocolSettingSelection.OpenVpnUdp:
                    return VpnTechnology.OpenUdp;
                case VpnProtocolSettingSelection.OpenVpnTcp:
                    return VpnTechnology.OpenTcp;
                case VpnProtocolSettingSelection.ValsaLia:
                    return VpnTechnology.ValsaLia;
                default:
                    // Callers must keep Auto out of this call, as HasWhereToReconnect does by
                    // testing for Auto before calling.
                    throw new ArgumentOutOfRangeException(nameof(s), s,
                        "Cannot map this VpnProtocolSetting to VpnTechnology");
            }
        }

        /// <summary>
        /// The reverse of ToVpnTechnology, but it never throws: any technology without a selection of
        /// its own, such as Unknown, gives Unknown.
        /// </summary>
        public static VpnProtocolSettingSelection ToVpnProtocolSettingSelection(this VpnTechnology t)
        {
            switch (t)
            {
                case VpnTechnology.OpenUdp:
                    return VpnProtocolSettingSelection.OpenVpnUdp;
                case VpnTechnology.OpenTcp:
                    return VpnProtocolSettingSelection.OpenVpnTcp;
                case VpnTechnology.ValsaLia:
                    return VpnProtocolSettingSelection.ValsaLia;
                default:
                    return VpnProtocolSettingSelection.Unknown;
            }
        }

        /// <summary>
        /// Gives a readable label for each known selection, for example OpenVpnTcp gives "OpenVPN
        /// TCP".
        /// </summary>
        public static string ToAnalyticsString(this VpnProtocolSettingSelection s)
        {
            switch (s)
            {
                case VpnProtocolSettingSelection.Auto:
                    return "Automatic";
                case VpnProtocolSettingSelection.OpenVpnUdp:
                    return "OpenVPN UDP";
                case VpnProtocolSettingSelection.OpenVpnTcp:
                    return "OpenVPN TCP";
                case VpnProtocolSettingSelection.ValsaLia:
                    return "ValsaLia";
                default:
                    // Any other value, such as Unknown, falls back to the enum's own name.
                    return s.ToString();
            }
        }
    }
}
