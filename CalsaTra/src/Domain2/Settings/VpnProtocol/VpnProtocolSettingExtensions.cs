/*
 * Converts between the protocol setting and the VPN technology in both directions and renders the
 * setting for analytics. The forward map throws for any selection without a technology, such as
 * Auto. The reverse map falls back to Unknown, and the analytics map falls back to the enum name.
 */
using System;
using JetBrains.Annotations;
using CalsaTra.Domain2.Vpn.Models;

namespace CalsaTra.Domain2.Settings.VpnProtocol;

public static class VpnProtocolSettingExtensions
{
    [NotNull]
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

            // Auto and Unknown both reach this case, so only the three concrete selections
            // convert.
            default:
                throw new ArgumentOutOfRangeException(nameof(s), s, "Cannot map this VpnProtocolSetting to VpnTechnology");
        }
    }

    /// <summary>
    /// Technologies without a setting of their own map to Unknown.
    /// </summary>
    public static VpnProtocolSettingSelection ToVpnProtocolSettingSelection(this VpnTechnology t) => t switch
    {
        VpnTechnology.OpenUdp => VpnProtocolSettingSelection.OpenVpnUdp,
        VpnTechnology.OpenTcp => VpnProtocolSettingSelection.OpenVpnTcp,
        VpnTechnology.ValsaLia => VpnProtocolSettingSelection.ValsaLia,
        _ => VpnProtocolSettingSelection.Unknown
    };

    [NotNull]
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
            
            // Any other value, such as Unknown, is printed as its enum name via ToString, so the
            // result is never null.
            default:
                return s.ToString();
        }
    }
}
