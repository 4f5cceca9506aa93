/*
 * Analytics event for opening phone number verification: 2FA category, no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaSmsVerifyScreen : AnalyticEventBase
    {
        public override string Category => "2FA";

        public override string Action => "Open phone number verification";

        public override string Label => null;
    }
}
