/*
 * Analytics event for the no-gateways screen: Main category, fixed action text, null label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowNoGatewaysScreen : AnalyticEventBase
    {
        public override string Category => "Main";

        public override string Action => "Show no gateways screen";

        public override string Label => null;
    }
}
