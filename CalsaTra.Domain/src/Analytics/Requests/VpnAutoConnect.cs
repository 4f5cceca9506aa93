/*
 * Analytics event for an automatic gateway connection, labelled from the gateway and the protocol
 * setting.
 */
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class VpnAutoConnect : AnalyticEventBase
    {
        public VpnAutoConnect(Gateway gateway, VpnProtocolSettingSelection vpnProtocolSetting)
        {
            // Only shared gateways put their name in the label; any other gateway type is reported
            // as an organization gateway, with just the protocol text.
            Label = (gateway.Type switch
            {
                GatewayType.Shared => $"Auto-connect to shared Gateway `{gateway.Name}` using `{vpnProtocolSetting.ToAnalyticsString()}`",
                _ => $"Auto-connect to organization Gateway using `{vpnProtocolSetting.ToAnalyticsString()}`"
            });
        }

        public override string Category => Domain.Analytics.Category.VPN;
        public override string Action   => Domain.Analytics.AppAction.AutoConnect;
        public override string Label    { get; }
    }
}
