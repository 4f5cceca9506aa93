/*
 * Analytics event for an unexplained disconnect, reported under VPN with the UnknownDisconnect
 * action and a label fixed at construction.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class VpnUnknownDisconnect : AnalyticEventBase
    {
        public VpnUnknownDisconnect(ConnectionAttemptInfo connectionAttemptInfo)
        {
            // Same label shape as the disconnect event but with "Unknown" in front; only the
            // shared type includes DisplayName, the others show just the protocol.
            Label = connectionAttemptInfo.Type switch
            {
                GatewayType.Shared => $"Unknown disconnect from shared Gateway `{connectionAttemptInfo.DisplayName}` using `{connectionAttemptInfo.VpnProtocol.ToAnalyticsString()}`",
                _                  => $"Unknown disconnect from organization Gateway using `{connectionAttemptInfo.VpnProtocol.ToAnalyticsString()}`"
            };
        }

        public override string Category => Domain.Analytics.Category.VPN;
        public override string Action   => Domain.Analytics.AppAction.UnknownDisconnect;
        public override string Label    { get; }
    }
}
