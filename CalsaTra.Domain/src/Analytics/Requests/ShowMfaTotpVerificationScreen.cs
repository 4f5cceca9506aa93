/*
 * Analytics event for opening authentication app verification: 2FA category, no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaTotpVerificationScreen : AnalyticEventBase
    {
        public override string Category => "2FA";

        public override string Action => "Open authentication app verification";

        public override string Label => null;
    }
}
