/*
 * Analytics event for a connect request, labelled from the gateway and the protocol setting.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.Protocol;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class VpnConnect : AnalyticEventBase
    {
        public VpnConnect(Gateway gateway, VpnProtocolSettingSelection vpnProtocolSetting)
        {
            // Shared gateways are named in the label; every other type is labelled an organization
            // gateway, so its name is not logged.
            Label = gateway.Type switch
            {
                GatewayType.Shared => $"Connect to shared Gateway `{gateway.Name}` using `{vpnProtocolSetting.ToAnalyticsString()}`",
                _ => $"Connect to organization Gateway using `{vpnProtocolSetting.ToAnalyticsString()}`"
            };
        }

        public override string Category => Domain.Analytics.Category.VPN;
        public override string Action   => Domain.Analytics.AppAction.Connect;
        public override string Label    { get; }
    }
}
