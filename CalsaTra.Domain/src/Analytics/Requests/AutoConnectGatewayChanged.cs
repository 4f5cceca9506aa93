/*
 * Builds the auto-connect analytics event for a chosen gateway. Only a shared gateway's name goes
 * into the label; a private gateway gets one fixed label that hides which gateway was picked.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class AutoConnectGatewayChanged : AnalyticEventBase
    {
        public AutoConnectGatewayChanged(Gateway gateway)
        {
            switch (gateway.Type)
            {
                case GatewayType.Shared:
                    Label = $"Selected shared Gateway `{gateway.Name}` for auto-connect";
                    break;

                case GatewayType.Private:
                // Any GatewayType without its own case falls through with Private to the generic
                // label, so a new type never throws here.
                default:
                    Label = "Selected organization Gateway for auto-connect";
                    break;
            }
        }

        public override string Category => "Auto-connect";
        public override string Action => "Select the Gateway";
        public override string Label { get; }
    }
}
