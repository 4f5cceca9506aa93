/*
 * Analytics event for the main gateways screen: Main category, fixed action text, null label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowGatewaysMainScreen : AnalyticEventBase
    {
        public override string Category => "Main";

        public override string Action => "Show main screen";

        public override string Label => null;
    }
}
