/*
 * Analytics event for an established connection, labelled from the attempt's type, display name
 * and protocol.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Vpn.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class VpnConnected : AnalyticEventBase
    {
        public VpnConnected(ConnectionAttemptInfo connectionAttemptInfo)
        {
            // Only the shared type includes the display name; any other type yields the
            // organization wording with just the protocol's analytics string.
            Label = connectionAttemptInfo.Type switch
            {
                GatewayType.Shared => $"Connected to shared Gateway `{connectionAttemptInfo.DisplayName}` using `{connectionAttemptInfo.VpnProtocol.ToAnalyticsString()}`",
                _                  => $"Connected to organization Gateway using `{connectionAttemptInfo.VpnProtocol.ToAnalyticsString()}`"
            };
        }

        public override string Category => Domain.Analytics.Category.VPN;
        public override string Action   => Domain.Analytics.AppAction.Connected;
        public override string Label    { get; }
    }
}
