/*
 * Analytics event for choosing a VPN protocol, with the choice turned into a label once, at
 * construction.
 */
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class SelectProtocol : AnalyticEventBase
    {
        public SelectProtocol(VpnProtocolSettingSelection selectedProtocol)
        {
            // Auto and the two OpenVPN choices get fixed wording; any other value falls back to
            // the enum's own text, giving "Selected" followed by that text.
            Label = selectedProtocol switch
            {
                VpnProtocolSettingSelection.Auto       => "Selected Automatic",
                VpnProtocolSettingSelection.OpenVpnUdp => "Selected OpenVPN UDP",
                VpnProtocolSettingSelection.OpenVpnTcp => "Selected OpenVPN TCP",
                _ => $"Selected {selectedProtocol}"
            };
        }

        public override string Category => Domain.Analytics.Category.VPNProtocol;
        public override string Action   => Domain.Analytics.AppAction.SelectProtocol;
        public override string Label    { get; }
    }
}
