/*
 * Records the VPN protocol chosen in settings by turning the selection into a fixed label in the
 * constructor.
 */
using System;
using CalsaTra.Domain2.Settings.VpnProtocol;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class SelectProtocol : AnalyticEventBase
    {
        public SelectProtocol(VpnProtocolSettingSelection selectedProtocol)
        {
            switch (selectedProtocol)
            {
                case VpnProtocolSettingSelection.Auto:
                    Label = "Selected Automatic";
                    break;
                case VpnProtocolSettingSelection.OpenVpnUdp:
                    Label = "Selected OpenVPN UDP";
                    break;
                case VpnProtocolSettingSelection.OpenVpnTcp:
                    Label = "Selected OpenVPN TCP";
                    break;
                // Any other member gets the enum's ToString text, so a member named X gives
                // "Selected X", while an undefined numeric value appears as its number.
                default:
                    Label = $"Selected {selectedProtocol}";
                    break;
            }
        }
        
        public override string Category => "VPN Protocol";
        public override string Action => "Select VPN Protocol";
        public override string Label { get; }
    }
}
