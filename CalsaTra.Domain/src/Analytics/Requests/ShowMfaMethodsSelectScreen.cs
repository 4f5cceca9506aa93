/*
 * Analytics event for opening the 2FA methods list: 2FA category, no label.
 */
namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaMethodsSelectScreen : AnalyticEventBase
    {
        public override string Category => "2FA";

        public override string Action => "Open 2FA methods list";

        public override string Label => null;
    }
}
