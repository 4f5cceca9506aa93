/*
 * Analytics event for a disconnect, with the label computed once from the attempt's type, display
 * name and protocol.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class VpnDisconnect : AnalyticEventBase
    {
        public VpnDisconnect(ConnectionAttemptInfo connectionAttemptInfo)
        {
            // Shared attempts are named by DisplayName; every other type uses the organization
            // wording, which leaves out the gateway name.
            Label = connectionAttemptInfo.Type switch
            {
                GatewayType.Shared => $"Disconnect from shared Gateway `{connectionAttemptInfo.DisplayName}` using `{connectionAttemptInfo.VpnProtocol.ToAnalyticsString()}`",
                _                  => $"Disconnect from organization Gateway using `{connectionAttemptInfo.VpnProtocol.ToAnalyticsString()}`"
            };
        }

        public override string Category => Domain.Analytics.Category.VPN;
        public override string Action   => Domain.Analytics.AppAction.Disconnect;
        public override string Label    { get; }
    }
}
