/*
 * Analytics events for changes to auto-connect preferences, all in the "Auto-connect" category,
 * each fixing its label in the constructor. One reports which gateway was chosen. The other two
 * report the on-launch and untrusted-WiFi toggles, and their labels only say enabled or disabled.
 */
using DalnoTro.Utils;
using CalsaTra.Domain2.Gateways;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class AutoConnectGatewayChanged : AnalyticEventBase
    {
        public AutoConnectGatewayChanged(Option<Gateway> gateway)
        {
            // An empty option means no specific gateway was chosen and is reported as nearest; a
            // present option is then split by gateway type.
            if (!gateway.HasValue)
            {
                Label = "Selected nearest Gateway for auto-connect";
            }
            else if (gateway.Value.Type == GatewayType.Shared)
            {
                // Only shared gateways put their name into the label, quoted in backticks; every
                // other type falls through to the generic organization text.
                Label = $"Selected shared Gateway `{gateway.Value.Name}` for auto-connect";
            }
            else
            {
                Label = "Selected organization Gateway for auto-connect";
            }
        }
        
        public override string Category => "Auto-connect";
        public override string Action => "Select the Gateway";
        public override string Label { get; }
    }
    
    
    public class AutoConnectSettingWhenLaunchAppChanged : AnalyticEventBase
    {
        public AutoConnectSettingWhenLaunchAppChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled when app launches";
            }
            else
            {
                Label = "Disabled when app launches";
            }
        }
        
        public override string Category => "Auto-connect";
        public override string Action => "When app launches";
        public override string Label { get; }
    }
    
    
    public class AutoConnectSettingWhenUntrustedWiFiChanged : AnalyticEventBase
    {
        public AutoConnectSettingWhenUntrustedWiFiChanged(bool enabled)
        {
            if (enabled)
            {
                Label = "Enabled when using untrusted WiFi";
            }
            else
            {
                Label = "Disabled when using untrusted WiFi";
            }
        }
        
        public override string Category => "Auto-connect";
        public override string Action => "When using untrusted WiFi";
        public override string Label { get; }
    }
}
