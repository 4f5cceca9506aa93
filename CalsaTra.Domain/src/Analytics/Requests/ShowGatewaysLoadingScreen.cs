/*
 * Records showing the gateways loading screen in the main category, with a null label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowGatewaysLoadingScreen : AnalyticEventBase
    {
        public override string Category => "Main";
        public override string Action => "Show loading screen";
        public override string Label => null;
    }
}
