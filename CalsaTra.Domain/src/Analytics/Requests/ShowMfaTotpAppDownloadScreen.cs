/*
 * Analytics event for suggesting an authentication app download: 2FA category, no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaTotpAppDownloadScreen : AnalyticEventBase
    {
        public override string Category => "2FA";

        public override string Action => "Open authentication app download suggestion";

        public override string Label => null;
    }
}
